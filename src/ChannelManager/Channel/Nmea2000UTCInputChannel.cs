using System;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.SimNetInterface;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    public class Nmea2000UTCInputChannel : Nmea2000InputChannel
    {
        private DateTime _defaultDate;
        private SimVarNum _simVarUtcDate;
        private EventHandler _stuffChanged;

        internal Nmea2000UTCInputChannel(IChannelData channelData, double preScale) : base(channelData, SimNetVariables.varUtcTime, preScale)
        {
            this._defaultDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            this._simVarUtcDate = SimNetVariables.varUtcDate;

            this._stuffChanged = new EventHandler(StuffChanged);
            this._simVarUtcDate.ValueChanged += this._stuffChanged;
            this._simVarUtcDate.ScaleChanged += this._stuffChanged;
            this._simVarUtcDate.ValidChanged += this._stuffChanged;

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
                        this._simVarUtcDate.ValueChanged -= this._stuffChanged;
                        this._simVarUtcDate.ScaleChanged -= this._stuffChanged;
                        this._simVarUtcDate.ValidChanged -= this._stuffChanged;
                    }
                }
                base.Dispose(disposing);
            }
        }

        private void CheckData()
        {
            if (SimNetVariables.varUtcTime.Valid & SimNetVariables.varUtcDate.Valid)
            {
                DateTime currDT = this._defaultDate.AddDays(SimNetVariables.varUtcDate.Value * this.Prescale);
                currDT = currDT.AddSeconds(SimNetVariables.varUtcTime.Value * this.Prescale);
                this.SetCurrentValue(currDT);
                this.SetChannelAvailability(true);
            }
            else
            {
                this.SetCurrentValue(null);
                this.SetChannelAvailability(false);
            }
        }

        private void StuffChanged(object sender, EventArgs e)
        {
            this.CheckData();
        }
    }
}
