/*
 * Builds a date-and-time value from two SimNet variables: the base class watches the time-of-day
 * variable passed to it, and this class subscribes to the date variable as well. A change to
 * either one ends in CheckData. The channel's value is the datum plus the scaled day count plus
 * the scaled seconds.
 */
using System;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Obdatra.Common.UnitConversion.Constants;
using Torrimex.Obdatra.SimNetInterface;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    /// <summary>
    /// An input channel for NMEA2000 systems to retrieve local time.
    /// </summary>
    public class Nmea2000LocalTimeInputChannel : Nmea2000InputChannel
    {
        private DateTime _defaultDate = Conversion.UTCTimeDatum;
        private SimVarNum _simVarUtcDate;
        /// <summary>
        /// Keeping one delegate instance lets Dispose remove exactly the handler that was added to
        /// all three events.
        /// </summary>
        private EventHandler _utcDateChanged;

        internal Nmea2000LocalTimeInputChannel(IChannelData channelData, double preScale)
            : base(channelData, SimNetVariables.varUtcTime, preScale)
        {
            _simVarUtcDate = SimNetVariables.varUtcDate;
            _simVarUtcDate.ValueChanged += (_utcDateChanged = new EventHandler(UtcDateChanged));
            _simVarUtcDate.ScaleChanged += _utcDateChanged;
            _simVarUtcDate.ValidChanged += _utcDateChanged;

            // Gives the channel a value and availability at construction, before either variable
            // raises an event.
            CheckData();
        }

        protected override void UpdateChannel()
        {
            CheckData();
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                if (!_IsDisposed)
                {
                    if (disposing)
                    {
                        // Unregister from the SimVar
                        _simVarUtcDate.ValueChanged -= _utcDateChanged;
                        _simVarUtcDate.ScaleChanged -= _utcDateChanged;
                        _simVarUtcDate.ValidChanged -= _utcDateChanged;
                    }
                }

                // Let base class do any other work
                base.Dispose(disposing);
            }
        }

        private void CheckData()
        {
            // Both variables must be valid; if either is invalid, the value becomes null and the
            // channel is marked unavailable.
            if ((SimNetVariables.varUtcTime.Valid) && (SimNetVariables.varUtcDate.Valid))
            {
                // Prescale applies to both parts. With a prescale of 1, a date of 2 and a time of
                // 3600, the result is the datum plus 2 days plus 1 hour.
                DateTime newDate = _defaultDate.AddDays(SimNetVariables.varUtcDate.Value * Prescale);
                newDate = newDate.AddSeconds(SimNetVariables.varUtcTime.Value * Prescale);
                SetCurrentValue(newDate);
                SetChannelAvailability(true);
            }
            else
            {
                SetCurrentValue(null);
                SetChannelAvailability(false);
            }
        }

        private void UtcDateChanged(object sender, EventArgs e)
        {
            CheckData();
        }
    }
}
