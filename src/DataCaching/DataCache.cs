namespace Torrimex.Obdatra.DataCaching
{
    /// <summary>
    /// The process-wide data cache; the Channel Manager makes sure it exists before its channels do
    /// </summary>
    public class DataCache
    {
        /// <summary>
        /// Created on first use of the class. The constructor is private, so this is the only
        /// instance.
        /// </summary>
        public static readonly DataCache Instance = new DataCache();

        private DataCache()
        {
        }
    }
}
