/*
 * Turns one SimNet variable into a channel value. The constructors that take a SimVarNum or a
 * SimVarNumMultyInstance store it with a prescale factor and subscribe to its value, scale and
 * validity events. Each of these ends in UpdateChannel, which stores the scaled value while the
 * variable is valid and null otherwise. Subclasses change the result by overriding UpdateChannel,
 * Prescale or the three OnVariable methods, and Dispose removes the subscriptions.
 */
#region Using Directives
using System;
using Torrimex.Obdatra.SimNetInterface;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Obdatra.Logging;

#endregion

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    public class Nmea2000InputChannel : ChannelBase
    {   
        public SimVarNum SimVarNum { get { return _SimVarNum; } }
        /// <summary>
        /// Picks the live or the test variable table by testChannel and indexes it with the SimNet
        /// variable id.
        /// </summary>
        public static SimVarNum GetSimVarNum(ushort simNetVariableId, bool testChannel)
        {
            if (testChannel == false)
            {
                return SimNetVariables.SimVarNums[simNetVariableId];
            }
            else
            {
                return SimNetVariables.TestSimVarNums[simNetVariableId];
            }
            
        }
        private SimVarNum _SimVarNum;
        
        private double _Prescale;
  
        #region Constructors

        internal Nmea2000InputChannel(IChannelData channelData, SimVarSatellites simVarNum)
            : base(channelData.ChannelID, channelData.ChannelName, channelData.MeasurementType.ToString())
        {
        }

        internal Nmea2000InputChannel(IChannelData channelData, SimVarNum simVarNum, double prescale)
            : this(channelData.ChannelID, channelData.ChannelName, channelData.MeasurementType.ToString(), simVarNum, prescale)
        {
        }
        internal Nmea2000InputChannel(IChannelData channelData, SimVarNumMultyInstance simVarNum, double prescale)
            : this(channelData.ChannelID, channelData.ChannelName, channelData.MeasurementType.ToString(), simVarNum, prescale)
        {
        }

        internal Nmea2000InputChannel(string channelID, string channelName, string measurementType, SimVarNum simVarNum, double prescale): base(channelID, channelName, measurementType)
        {
            this._SimVarNum = simVarNum;
            
            this._Prescale = prescale;

            // Subscribing here rather than in OnHookUpDataSourceEvents keeps the value current
            // while no listener is attached, so a late subscriber reads an up-to-date value.
            this._SimVarNum.ValueChanged += new EventHandler(_SimVarNum_ValueChanged);
            this._SimVarNum.ScaleChanged += new EventHandler(_SimVarNum_ScaleChanged);
            this._SimVarNum.ValidChanged += new EventHandler(_SimVarNum_ValidChanged);
        }

        internal Nmea2000InputChannel(string channelID, string channelName, string measurementType, SimVarNumMultyInstance simVarNum, double prescale) : base(channelID, channelName, measurementType)
        {
            this._SimVarNum = simVarNum;
            this._Prescale = prescale;
           
            this._SimVarNum.ValueChanged += new EventHandler(_SimVarNum_ValueChanged);
            this._SimVarNum.ScaleChanged += new EventHandler(_SimVarNum_ScaleChanged);
            this._SimVarNum.ValidChanged += new EventHandler(_SimVarNum_ValidChanged);
        }

        #endregion

        #region Overrides to change signals from INav
        void _SimVarNum_ValidChanged(object sender, EventArgs e)
        {
            this.OnVariableValidChanged(this, this._SimVarNum);
        }

        void _SimVarNum_ValueChanged(object sender, EventArgs e)
        {
            this.OnVariableValueChanged(this, this._SimVarNum);
        }

        void _SimVarNum_ScaleChanged(object sender, EventArgs e)
        {
            this.OnVariableScaleChanged(this, this._SimVarNum);
        }

        protected override void OnHookUpDataSourceEvents()
        {
            // already done in constructor
        }

        protected override void OnUnHookDataSourceEvents()
        {
        }

        /// <summary>
        /// All three source events share one update, so a validity or scale change re-reads the
        /// variable just as a new value does.
        /// </summary>
        protected virtual void OnVariableValueChanged(object sender, SimVarNum simVarNum)
        {
            UpdateChannel();
        }

        protected virtual void OnVariableScaleChanged(object sender, SimVarNum simVarNum)
        {
            UpdateChannel();
        }
        protected virtual void OnVariableValidChanged(object sender, SimVarNum simVarNum)
        {
            UpdateChannel();
        }

        

        #endregion

        /// <summary>
        /// For example, a variable value of 125 with a prescale of 0.5 stores 62.5, and an invalid
        /// variable stores null, which makes the channel unavailable. An unchanged scaled value
        /// only refreshes the update time in SetCurrentValue.
        /// </summary>
        protected virtual void UpdateChannel()
        {
            if (_SimVarNum.Valid)
            {
                this.SetCurrentValue(_SimVarNum.Value * this.Prescale);
            }
            else
            {
                this.SetCurrentValue(null);
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply the factor; UpdateChannel reads it through this
        /// property.
        /// </summary>
        protected virtual double Prescale
        {
            get
            {
                return _Prescale;
            }
        }

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            // base.Dispose re-enters the instance lock, which Monitor locks allow. Removing a
            // fresh delegate works because delegates to the same method and target compare equal.
            // Subscriptions are removed only on the first Dispose with disposing true.
            lock (this)
            {
                if (this._IsDisposed == false)
                {
                    if (disposing == true)
                    {
                        if (this._SimVarNum != null)
                        {
                            this._SimVarNum.ValueChanged -= new EventHandler(_SimVarNum_ValueChanged);
                            this._SimVarNum.ScaleChanged -= new EventHandler(_SimVarNum_ScaleChanged);
                            this._SimVarNum.ValidChanged -= new EventHandler(_SimVarNum_ValidChanged);
                        }
                    }
                }
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
