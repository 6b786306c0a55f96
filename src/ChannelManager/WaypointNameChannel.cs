/*
 * Provides a waypoint name channel whose text drops the number prefix from the base text value.
 */
using System;
using Torrimex.Obdatra.ChannelManager.Channel;
using System.Diagnostics.CodeAnalysis;

namespace Torrimex.Obdatra.ChannelManager
{
    /// <summary>
    /// A specialised channel that reurns only the name from the value channel (which looks like "23: Geneva");
    /// </summary>
    public class WaypointNameChannel : AppCalculatedChannel 
    {
        public const string NumberNameSeparator = ": ";

        public WaypointNameChannel(string channelID, string channelName, string measurementType)
            : base(channelID,channelName,measurementType)
        {
        }

        public override string TextValue
        {
            get
            {

                string text = base.TextValue;
                // For example, "23: Geneva" finds ": " at index 2 and returns the text from index
                // 4, "Geneva". Text without the separator is returned unchanged.
                int ColonIndex = text.IndexOf(NumberNameSeparator);
                if (ColonIndex != -1)
                {
                    return text.Substring(ColonIndex + NumberNameSeparator.Length);
                }
                return text;
            }
        }



    }
 
}
