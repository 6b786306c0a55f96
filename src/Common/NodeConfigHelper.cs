namespace Torrimex.Obdatra.Common
{
    /// <summary>
    /// The role of this node in the navigation system
    /// </summary>
    public class NodeConfigHelper
    {
        public static readonly NodeConfigHelper Instance = new NodeConfigHelper();

        /// <summary>
        /// Whether this node is the master node (setting IsMaster, false when missing)
        /// </summary>
        public bool IsMaster { get { return bool.Parse(AppSettingsHelper.Get("IsMaster", "false")); } }
    }
}
