namespace Torrimex.Obdatra.VoyageControl
{
    /// <summary>
    /// Quality of the GPS fix
    /// </summary>
    public enum GPSQuality
    {
        /// <summary>
        /// NotSet is -1, so NoFix is 0 and Valid is 2.
        /// </summary>
        NotSet = -1,
        NoFix,
        Acquiring,
        Valid,
        Auto,
        DGPS,
        ESTIMATED,
        MANUAL,
        SIMULATE,
        Error
    }
}
