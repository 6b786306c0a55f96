namespace Torrimex.Obdatra.Geo
{
    /// <summary>
    /// A pair of Loran time differences; both zero means no position
    /// </summary>
    public struct TDPair
    {
        private readonly double _TDa;
        private readonly double _TDb;

        public TDPair(double tda, double tdb)
        {
            _TDa = tda;
            _TDb = tdb;
        }

        public double TDa { get { return _TDa; } }

        public double TDb { get { return _TDb; } }

        /// <summary>
        /// The test is exact. A pair with only one zero still counts as a position.
        /// </summary>
        public bool IsNull { get { return _TDa == 0 && _TDb == 0; } }
    }
}
