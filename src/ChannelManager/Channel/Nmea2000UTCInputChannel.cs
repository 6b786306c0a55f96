/*
 * Combines the SimNet UTC date and UTC time variables into one DateTime value. The base class
 * follows the time variable and this class also follows the date variable. A change on either runs
 * CheckData, which stores the combined value while both are valid and null otherwise.
 */
using System;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Obdatra.Common.UnitConversion.Constants;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.SimNetInterface;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    public class Nmea2000UTCInputChannel : Nmea2000InputChannel
    {
        private DateTime _defaultDate;
        private SimVarNum _simVarUtcDate;
        /// <summary>
        /// Kept so Dispose removes the very delegate added to all three date events.
        /// </summary>
        private EventHandler _utcDateChanged;

        internal Nmea2000UTCInputChannel(IChannelData channelData, double preScale) : base(channelData, SimNetVariables.varUtcTime, preScale)
        {
            this._defaultDate = Conversion.UTCTimeDatum;
            this._simVarUtcDate = SimNetVariables.varUtcDate;

            this._utcDateChanged = new EventHandler(UtcDateChanged);
            this._simVarUtcDate.ValueChanged += this._utcDateChanged;
            this._simVarUtcDate.ScaleChanged += this._utcDateChanged;
            this._simVarUtcDate.ValidChanged += this._utcDateChanged;

            // Gives the channel a value at once when both variables are already valid.
            this.CheckData();
        }


        protected override void UpdateChannel()
        {
            this.CheckData();
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                if (this._IsDisposed == false)
                {
                    if (disposing == true)
                    {
                        this._simVarUtcDate.ValueChanged -= this._utcDateChanged;
                        this._simVarUtcDate.ScaleChanged -= this._utcDateChanged;
                        this._simVarUtcDate.ValidChanged -= this._utcDateChanged;
                    }
                }
                base.Dispose(disposing);
            }
        }

        private void CheckData()
        {
            // With a prescale of 1, a date value of 2 and a time value of 3600 give the datum plus
            // two days and one hour; the prescale applies to both variables.
            if (SimNetVariables.varUtcTime.Valid & SimNetVariables.varUtcDate.Valid)
            {
                DateTime currDT = this._defaultDate.AddDays(SimNetVariables.varUtcDate.Value * this.Prescale);
                currDT = currDT.AddSeconds(SimNetVariables.varUtcTime.Value * this.Prescale);
                this.SetCurrentValue(currDT);
                // SetCurrentValue has already made the channel available for a non-null value, so
                // this call changes nothing.
                this.SetChannelAvailability(true);
            }
            else
            {
                this.SetCurrentValue(null);
                this.SetChannelAvailability(false);
            }
        }

        private void UtcDateChanged(object sender, EventArgs e)
        {
            this.CheckData();
        }
    }
}
