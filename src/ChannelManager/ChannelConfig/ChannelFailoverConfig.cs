/*
 * Holds the failover configuration as a DataSet of two keyed tables: system channel ID to its
 * group, and user channel ID to the system channel that feeds it. ConfigurationResourceRetriever
 * reads it from ChannelFailoverConfig.xml, so these names must match that file.
 */
using System.Data;

namespace Torrimex.Obdatra.ChannelManager.ChannelConfig
{
    /// <summary>
    /// The group of every system channel, and the system channel each user channel is sourced from
    /// (ChannelFailoverConfig.xml)
    /// </summary>
    public class ChannelFailoverConfig : DataSet
    {
        public ChannelFailoverConfig()
        {
            DataSetName = "ChannelFailoverConfig";
            SystemChannels = new ChannelTable<SystemChannelsRow>("SystemChannels", new DataColumn("ChannelID"), new DataColumn("Grouping"));
            // UserChannelID is the key, so each user channel maps to one system channel and
            // FindByChannelID takes a user channel ID.
            UserToSystemChannelMap = new ChannelTable<UserToSystemChannelMapRow>("UserToSystemChannelMap", new DataColumn("UserChannelID"), new DataColumn("SystemChannelID"));
            Tables.Add(SystemChannels);
            Tables.Add(UserToSystemChannelMap);
        }

        public ChannelTable<SystemChannelsRow> SystemChannels { get; private set; }

        public ChannelTable<UserToSystemChannelMapRow> UserToSystemChannelMap { get; private set; }

        public class SystemChannelsRow : DataRow
        {
            public SystemChannelsRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            /// <summary>
            /// There is no null default here: reading a row without a Grouping attribute throws, so
            /// every row needs one.
            /// </summary>
            public string Grouping { get { return (string)this["Grouping"]; } }
        }

        public class UserToSystemChannelMapRow : DataRow
        {
            public UserToSystemChannelMapRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string SystemChannelID { get { return (string)this["SystemChannelID"]; } }
        }
    }
}
