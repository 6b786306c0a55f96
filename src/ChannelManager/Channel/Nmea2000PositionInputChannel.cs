/*
 * Combines latitude and longitude into one Position value. The base class watches the latitude
 * variable passed to it. This class subscribes to the longitude variable and forwards its valid,
 * value and scale changes to the same base notification methods, passing the longitude variable as
 * the source.
 */
using System;
using Torrimex.Obdatra.SimNetInterface;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    /// <summary>
    /// An input channel for NMEA2000 systems to retrieve position.
    /// </summary>
    public class Nmea2000PositionInputChannel : Nmea2000InputChannel
    {
        private SimVarNum _SimVarLong;

        internal Nmea2000PositionInputChannel(IChannelData channelData, double preScale)
            : base(channelData, SimNetVariables.varLat, preScale)
        {
            _SimVarLong = SimNetVariables.varLong;
            _SimVarLong.ValueChanged += new EventHandler(_SimVarLong_ValueChanged);
            _SimVarLong.ScaleChanged += new EventHandler(_SimVarLong_ScaleChanged);
            _SimVarLong.ValidChanged += new EventHandler(_SimVarLong_ValidChanged);
        }

        private void _SimVarLong_ValidChanged(object sender, EventArgs e)
        {
            OnVariableValidChanged(this, _SimVarLong);
        }

        private void _SimVarLong_ValueChanged(object sender, EventArgs e)
        {
            OnVariableValueChanged(this, _SimVarLong);
        }

        private void _SimVarLong_ScaleChanged(object sender, EventArgs e)
        {
            OnVariableScaleChanged(this, _SimVarLong);
        }

        protected override void UpdateChannel()
        {
            // Both coordinates must be valid at once; if either is invalid, the value becomes null
            // and the channel is marked unavailable.
            if (SimNetVariables.varLat.Valid && SimNetVariables.varLong.Valid)
            {
                Position p = new Position();
                // Both coordinates use the same prescale, so a raw latitude of 50 with a prescale
                // of 0.5 gives 25.
                p.Lat = SimNetVariables.varLat.Value * Prescale;
                p.Lon = SimNetVariables.varLong.Value * Prescale;
                SetCurrentValue(p);
                SetChannelAvailability(true);
            }
            else
            {
                SetCurrentValue(null);
                SetChannelAvailability(false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                if (!_IsDisposed)
                {
                    if (disposing)
                    {
                        // A newly created delegate still removes the earlier subscription, because
                        // delegate equality compares the target and the method.
                        _SimVarLong.ValueChanged -= new EventHandler(_SimVarLong_ValueChanged);
                        _SimVarLong.ScaleChanged -= new EventHandler(_SimVarLong_ScaleChanged);
                        _SimVarLong.ValidChanged -= new EventHandler(_SimVarLong_ValidChanged);
                    }
                }
                base.Dispose(disposing);
            }
        }
    }
}
