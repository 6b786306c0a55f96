/*
 * Holds per-channel display attributes in a DataSet with one table keyed by channel ID, and turns
 * one channel's row into a dictionary. ConfigurationResourceRetriever fills it with ReadXml, so
 * the DataSet, table and column names must match the XML, where ChannelTable maps every column to
 * an attribute.
 */
using System.Collections;
using System.Data;

namespace Torrimex.Obdatra.ChannelManager.ChannelConfig
{
    /// <summary>
    /// Display attributes of channels (ChannelAttributes.xml)
    /// </summary>
    public class ChannelAttributes : DataSet
    {
        public ChannelAttributes()
        {
            DataSetName = "ChannelAttributes";
            // ChannelID comes first because ChannelTable makes the first column the primary key
            // that FindByChannelID searches; columns given no type hold strings.
            ChannelAttribute = new ChannelTable<ChannelAttributeRow>("ChannelAttribute",
                new DataColumn("ChannelID"),
                new DataColumn("Abbreviation"),
                new DataColumn("DigitalDecimalPlaces", typeof(int)),
                new DataColumn("HasMultyInstances", typeof(bool)),
                new DataColumn("InstanceID", typeof(byte)));
            Tables.Add(ChannelAttribute);
        }

        public ChannelTable<ChannelAttributeRow> ChannelAttribute { get; private set; }

        public class ChannelAttributeRow : DataRow
        {
            public ChannelAttributeRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            /// <summary>
            /// Missing attributes read as an empty string, false and 0 instead of failing on
            /// DBNull.
            /// </summary>
            public string Abbreviation { get { return IsNull("Abbreviation") ? string.Empty : (string)this["Abbreviation"]; } }
            public bool HasMultyInstances { get { return !IsNull("HasMultyInstances") && (bool)this["HasMultyInstances"]; } }
            public byte InstanceID { get { return IsNull("InstanceID") ? (byte)0 : (byte)this["InstanceID"]; } }
        }
    }

    public static class ChannelAttributesLogic
    {
        /// <summary>
        /// The attributes set for a channel, column name to value; empty when it has none
        /// </summary>
        public static IDictionary GetChannelAttributes(ChannelAttributes channelAttributes, string channelID)
        {
            Hashtable attributes = new Hashtable();
            DataRow row = channelAttributes.ChannelAttribute.FindByChannelID(channelID);
            if (row != null)
            {
                foreach (DataColumn column in row.Table.Columns)
                {
                    // Missing attributes are left out rather than stored as null; ChannelID, being
                    // the key, is always included, and column names are unique, so Add never meets
                    // a duplicate.
                    if (row[column] != System.DBNull.Value)
                    {
                        attributes.Add(column.ColumnName, row[column]);
                    }
                }
            }
            return attributes;
        }
    }
}
