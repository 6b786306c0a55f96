using System;
using System.Data;

namespace Torrimex.Obdatra.ChannelManager.ChannelConfig
{
    /// <summary>
    /// A typed table of the channel configuration: its rows are TRow, its first column is the key and
    /// every column is read from an XML attribute
    /// </summary>
    public class ChannelTable<TRow> : DataTable where TRow : DataRow
    {
        internal ChannelTable(string tableName, params DataColumn[] columns)
            : base(tableName)
        {
            foreach (DataColumn column in columns)
            {
                // Attribute mapping makes ReadXml take each column from an XML attribute of the
                // row element.
                column.ColumnMapping = MappingType.Attribute;
                Columns.Add(column);
            }
            // At least one column is required. The first column becomes the primary key that
            // Rows.Find uses.
            PrimaryKey = new DataColumn[] { columns[0] };
        }

        public TRow FindByChannelID(string channelID)
        {
            // Returns null when no row has that key.
            return (TRow)Rows.Find(channelID);
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            // TRow needs a public constructor that takes a DataRowBuilder.
            return (DataRow)Activator.CreateInstance(typeof(TRow), builder);
        }
    }
}
