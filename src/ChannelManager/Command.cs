namespace Torrimex.Obdatra.ChannelManager
{
    /// <summary>
    /// Commands that can be issued to the user channels
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum Command
    {
        /// <summary>
        /// Values follow declaration order from 0, so inserting a member renumbers the ones after
        /// it.
        /// </summary>
        UserChannels_Magnetic,
        UserChannels_True,
        UserChannels_VariationSourceAutomatic,
        UserChannels_VariationSourceManual,
        UserChannels_DepthBelowWater,
        UserChannels_DepthBelowTransducer,
        UserChannels_DepthBelowKeel
    }
}
