namespace Torrimex.Obdatra.Common
{
    /// <summary>
    /// Whether bearings are shown relative to true or magnetic north
    /// </summary>
    public enum BearingMode
    {
        True,
        Magnetic
    }

    /// <summary>
    /// Where the magnetic variation comes from: the GPS (automatic) or the user's setting (manual)
    /// </summary>
    public enum VariationSource
    {
        Automatic,
        Manual
    }

    /// <summary>
    /// The kind of position fixing whose quality the GPS quality channel shows
    /// </summary>
    public enum FixQualitySource
    {
        GPS,
        WAAS,
        Loran
    }
}
