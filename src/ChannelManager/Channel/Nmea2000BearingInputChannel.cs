using System;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.SimNetInterface;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Obdatra.Nmea2000;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    /// <summary>
    /// An input channel for NMEA2000 systems to retrieve TrueNorth Bearings.
    /// </summary>
    public class Nmea2000BearingInputChannel : Nmea2000InputChannel
    {
        /// <summary>
        /// This is the shared varMagVar. All three of its events are handled, so the bearing is
        /// recomputed when the variation changes, not only when the bearing does.
        /// </summary>
        private SimVarNum _SimMagVar;
        private bool _Magnetic;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="channelData">Channel config.</param>
        /// <param name="varNum">SimVar description.</param>
        /// <param name="preScale">Prescale value.</param>
        /// <param name="magnetic">Indicates if bearing is magnetic (true) or true (false).</param>
        internal Nmea2000BearingInputChannel(IChannelData channelData, SimVarNum varNum, double preScale, bool magnetic)
            : base(channelData, varNum, preScale)
        {
            //bearings can be in true or magnetic measurement.
            //true bearings are in NEMA2000 already
            //but magnetic bearings need to be transformed to true bearings.
            _Magnetic = magnetic;
            _SimMagVar = SimNetVariables.varMagVar;
            _SimMagVar.ValueChanged += new EventHandler(_SimMagVar_ValueChanged);
            _SimMagVar.ScaleChanged += new EventHandler(_SimMagVar_ScaleChanged);
            _SimMagVar.ValidChanged += new EventHandler(_SimMagVar_ValidChanged);
            // The initial value is computed here because the base constructor only subscribes and
            // never calls UpdateChannel.
            UpdateChannel();
        }

        private void _SimMagVar_ValidChanged(object sender, EventArgs e)
        {
            UpdateChannel();
        }

        private void _SimMagVar_ValueChanged(object sender, EventArgs e)
        {
            UpdateChannel();
        }

        private void _SimMagVar_ScaleChanged(object sender, EventArgs e)
        {
            UpdateChannel();
        }

        protected override void UpdateChannel()
        {
            if (SimVarNum.Valid)
            {
                double dblValue = SimVarNum.Value * Prescale;
                // Magnetic bearings become true by subtracting variation. For example, with
                // prescale 1, a bearing of 100 and a variation of 5 gives 95.
                if (_Magnetic && _SimMagVar.Valid)
                {
                    dblValue -= (_SimMagVar.Value * Prescale);
                }
                else if (_Magnetic)
                {
                    // Used only when the network variation is invalid. This value is subtracted
                    // without Prescale. If it has no value either, the bearing is left
                    // uncorrected.
                    double? magVar = Torrimex.Obdatra.Nmea2000.Nmea2000ChannelDataListener.Instance.CalculatedMagVar;
                    if (magVar.HasValue)
                    {
                        dblValue -= magVar.Value;
                    }
                }
                SetCurrentValue(dblValue);
            }
            else
            {
                SetCurrentValue(null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The _IsDisposed check means the handlers are removed only once. base.Dispose is
            // still called every time, inside the lock.
            lock (this)
            {
                if (!_IsDisposed)
                {
                    if (disposing)
                    {
                        _SimMagVar.ValueChanged -= new EventHandler(_SimMagVar_ValueChanged);
                        _SimMagVar.ScaleChanged -= new EventHandler(_SimMagVar_ScaleChanged);
                        _SimMagVar.ValidChanged -= new EventHandler(_SimMagVar_ValidChanged);
                    }
                }
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// An input channel for NMEA2000 systems to retrieve true course over ground.
    /// </summary>
    public class Nmea2000COGTrueInputChannel : Nmea2000BearingInputChannel
    {
        /// <summary>
        /// With magnetic false, the value is only the prescaled varCog.
        /// </summary>
        internal Nmea2000COGTrueInputChannel(IChannelData channelData, double preScale)
            : base(channelData, SimNetVariables.varCog, preScale, false)
        { }
    }

    /// <summary>
    /// An input channel for NMEA2000 systems to retrieve magnetic course over ground.
    /// </summary>
    public class Nmea2000COGMagInputChannel : Nmea2000BearingInputChannel
    {
        /// <summary>
        /// With magnetic true, variation is subtracted from varCog.
        /// </summary>
        internal Nmea2000COGMagInputChannel(IChannelData channelData, double preScale)
            : base(channelData, SimNetVariables.varCog, preScale, true)
        { }
    }

    /// <summary>
    /// An input channel for NMEA2000 systems to retrieve relative bearings.
    /// </summary>
    public class Nmea2000BearingRelInputChannel : Nmea2000BearingInputChannel
    {
        //With NMEA2000 networks, the simvar 'varCog' is always going to be in true,
        //coz nmea2000 bridge already converts the magnetic to true.
        //but if config channel is in relative, then take it in relative and 
        //apply magnetic variation if BearingModeType is EMagnetic.
        internal Nmea2000BearingRelInputChannel(IChannelData channelData, SimVarNum varNum, double preScale)
            : base(channelData, varNum, preScale, true)
        { }

        /// <summary>
        /// This override ignores _Magnetic and the CalculatedMagVar fallback. It corrects only when
        /// the global BearingModeType is Magnetic and varMagVar is valid.
        /// </summary>
        protected override void UpdateChannel()
        {
            if (SimVarNum.Valid)
            {
                double dblValue = SimVarNum.Value * Prescale;
                //for relative bearings with bearing mode type is EMagnetic, apply magnetic variation.
                if (ChannelFacade.BearingModeType == BearingMode.Magnetic && SimNetVariables.varMagVar.Valid)
                {
                    dblValue -= (SimNetVariables.varMagVar.Value * Prescale);
                }
                SetCurrentValue(dblValue);
            }
            else
            {
                SetCurrentValue(null);
            }
        }
    }
}
