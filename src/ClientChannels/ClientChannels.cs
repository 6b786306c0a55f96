/*
 * Defines the read-only channel snapshot that display clients receive, and a list-backed container
 * of such snapshots. ClientChannel takes every value once, in its constructor, and its setters are
 * private, so a snapshot never changes after it is built. ClientChannelContainer gathers snapshots
 * with Add and Clear and exposes them only by enumeration, in the order added, with duplicates
 * kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torrimex.Obdatra.ClientChannels
{
    /// <summary>
    /// A copy of a user channel, as handed to display clients
    /// </summary>
    public interface IClientChannel
    {
        string ChannelID { get; }
        string ChannelName { get; }
        object CurrentValue { get; }
        bool IsAvailable { get; }
        string MeasurementType { get; }
        string TextValue { get; }

        /// <summary>
        /// The failover group of the channel's system source
        /// </summary>
        string Group { get; }

        /// <summary>
        /// Abbreviated title, empty when the channel has none
        /// </summary>
        string DisplayTitle { get; }

        bool HasMultyInstances { get; }
        byte InstanceID { get; }

        string ToDebugInfo();
    }

    public interface IClientChannels : IEnumerable<IClientChannel>
    {
    }

    /// <summary>
    /// Serializable lets formatters that honour this attribute copy the snapshot, but only if the
    /// object held in CurrentValue is serializable as well.
    /// </summary>
    [Serializable]
    public class ClientChannel : IClientChannel
    {
        public ClientChannel(string channelID, string channelName, object currentValue, bool isAvailable, string measurementType,
            string textValue, string group, string displayTitle, bool hasMultyInstances, byte instanceID)
        {
            ChannelID = channelID;
            ChannelName = channelName;
            CurrentValue = currentValue;
            IsAvailable = isAvailable;
            MeasurementType = measurementType;
            TextValue = textValue;
            Group = group;
            DisplayTitle = displayTitle;
            HasMultyInstances = hasMultyInstances;
            InstanceID = instanceID;
        }

        public string ChannelID { get; private set; }
        public string ChannelName { get; private set; }
        public object CurrentValue { get; private set; }
        public bool IsAvailable { get; private set; }
        public string MeasurementType { get; private set; }
        public string TextValue { get; private set; }
        public string Group { get; private set; }
        public string DisplayTitle { get; private set; }
        public bool HasMultyInstances { get; private set; }
        public byte InstanceID { get; private set; }

        public string ToDebugInfo()
        {
            // Produces one line per channel: a null value prints as [null], a null text as empty,
            // and newlines in the text are escaped, so channel ID Depth with value 12.5, text
            // "12.5" newline "m", available, in group A gives: Depth 12.5 `12.5\nm` OK [A].
            return string.Format("{0} {1} `{2}` {3} [{4}]", ChannelID, CurrentValue ?? "[null]", (TextValue ?? string.Empty).Replace("\n", "\\n"),
                IsAvailable ? "OK" : "unavailable", Group);
        }
    }

    public class ClientChannelContainer : IClientChannels
    {
        /// <summary>
        /// Held without a lock, so calling Add or Clear while an enumeration is running makes the
        /// List enumerator throw InvalidOperationException.
        /// </summary>
        private readonly List<IClientChannel> _Channels = new List<IClientChannel>();

        public void Add(IClientChannel channel)
        {
            _Channels.Add(channel);
        }

        public void Clear()
        {
            _Channels.Clear();
        }

        public IEnumerator<IClientChannel> GetEnumerator()
        {
            return _Channels.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator forwards to the generic one, so both walk the same list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
