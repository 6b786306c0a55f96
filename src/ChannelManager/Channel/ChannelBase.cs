/*
 * Holds one named, typed measurement value and tells listeners when its value, text, availability
 * or unit formatting changes. Values arrive through SetCurrentValue or the CurrentValue setter,
 * and the channel is available only while a non-null value is held. An idle channel lapses when
 * IsAvailable is read, unless a subclass turns CanExpire off, and an unavailable channel reads as
 * null and prints NullText. Listeners live in one EventHandlerList; the first subscription to any
 * event calls OnHookUpDataSourceEvents and the last removal calls OnUnHookDataSourceEvents. Unit
 * formatting comes from NauticalFormatProvider, whose change event the channel follows until
 * disposed.
 */
#region Using Directives
using System;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;

using Torrimex.Toolkit.ExceptionManagement;

using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.Geo;

#endregion

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    public abstract class ChannelBase: IChannel, IDisposable, IFormattable
    {
        #region Events and Delegates
        public static string NullText = LT.NoValue;  // allow this to be overridden by application it just needs to be set before channels are loaded.

        /// <summary>
        /// Counts subscriptions across all five events together, so the data source stays hooked
        /// while any listener of any kind remains.
        /// </summary>
        private int _EventCount = 0;
 
        /// <summary>
        /// Set to null by ClearEventHandlers; every access checks for null under _ChangeEventLock,
        /// and after that subscriptions are dropped without error.
        /// </summary>
        private System.ComponentModel.EventHandlerList myChangeEvents = new System.ComponentModel.EventHandlerList();
        private object _ChangeEventLock = new object();

        private static readonly object EventChannelIsAvailable = new object();
        private static readonly object EventChannelChanged = new object();
        private static readonly object EventCurrentValue = new object();
        private static readonly object EventTextValue = new object();
        private static readonly object EventChannelUnitInfo = new object();

        private Torrimex.Obdatra.Common.UnitConversion.IUnitConversionInformation _ChannelUnitInfo = null;
        #endregion

        internal ChannelBase(string channelID, string channelName, string measurementType)
        {
            // this always has to be a known value, therefore is immutable.
            this._ChannelID = channelID;
            // this name must not be used for display purposes, as the currentvalue unit will dictacte the textvalue unit.
            this._ChannelName = channelName;

            // if the measurment type doesn't exist, we are in big trouble!
            this._MeasurementType = measurementType;
            // Construction fails outright when the measurement type has no unit information, since
            // all formatting depends on it.
            this._ChannelUnitInfo = NauticalFormatProvider.Instance.GetUnitInfo(this._MeasurementType);
            if (this._ChannelUnitInfo == null)
            {
                string message = string.Format("Unable to get unit conversion infomration for channel Id[{0}], Measurement Type[{1}]", this.ChannelID, this.MeasurementType);
                throw new ChannelManagerException(message);
            }

            // The shared provider's event holds a reference to this channel until Dispose removes
            // the handler.
            NauticalFormatProvider.Instance.FormattingChanged += new FormattingChangedEvent(ChannelBase_FormattingChanged);

            this._TimeStamp = System.DateTime.Now.Ticks;
        }

        /// <summary>
        /// Raises ChannelUnitInfoChanged and then TextValueChanged without touching the value.
        /// </summary>
        internal void UpdateDisplayFormatting(string ChangedMeasurementTypes)
        {
            FireEvent(EventChannelUnitInfo);
            FireEvent(EventTextValue);
        }

        #region Properties

        public IUnitConversionInformation ChannelUnitInfo { get { return this._ChannelUnitInfo; } }

        #region ID Name
        private readonly string _ChannelID;
        public string ChannelID { get { return this._ChannelID; } }

        private readonly string _ChannelName;
        public string ChannelName { get { return this._ChannelName; } }
        #endregion

        #region Availability
        protected bool _IsAvailable = false;
        protected virtual bool CanExpire
        {
            get { return true; }
        }
        public bool IsAvailable
        {
            get
            {
                // Expiry is checked lazily on read: only an available channel that can expire is
                // tested, and going stale raises the same events as any other loss of
                // availability.
                if ((this._IsAvailable == true) && this.CanExpire)
                {
                    // 120,000,000 ticks of 100 ns is 12 seconds since the last value arrived; a
                    // value last refreshed 13 seconds ago makes this read flip the channel to
                    // unavailable, while 11 seconds leaves it available.
                    if ((System.DateTime.Now.Ticks - this._LastUpdated) > 120000000L)
                    {
                        this.SetChannelAvailability(false);
                    }
                }
                return this._IsAvailable;
            }
        }

        /// <summary>
        /// A request for true is downgraded to false when no value is held, so availability set
        /// through here always comes with a non-null value.
        /// </summary>
        protected internal virtual void SetChannelAvailability(bool available)
        {
            // we also need there to be a value even if it is null to set availability.
            bool currAvailability = (available && (this._CurrentValue != null));
            if (this._IsAvailable.Equals(currAvailability) == true)
            {
                // no need to change or notify of change.
                return;
            }

            if (currAvailability == true)
            {
                this._IsAvailable = true;
                this.FireEvent(EventChannelIsAvailable);
            }
            else
            {
                // Losing availability also raises CurrentValueChanged, because CurrentValue now
                // reads as null even though the stored value may remain.
                this._IsAvailable = false;
                this.FireEvent(EventChannelIsAvailable);
                this.FireEvent(EventCurrentValue);
            }
        }
        #endregion
        
        #region time
        protected long _LastUpdated;
        private long _TimeStamp;
        public long TimeStamp { get { return this._TimeStamp; } }
        #endregion

        #region MeasurementType

        public virtual string MeasurementType { get { return this._MeasurementType; } }
        private readonly string _MeasurementType;
        #endregion

        #region Value
        private object _CurrentValue;
        public virtual object CurrentValue
        {
            get
            {
                // Logs the inconsistent state where availability is set but no value is held, then
                // still returns the null.
                if ((_CurrentValue == null) && _IsAvailable)
                {
                    TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Channel [{0}] [{1}], Is set availabe but its value is NULL (CurrentValue)", this.ChannelID, this.GetType().Name);
                }

                if (_IsAvailable == false)
                {
                    return null;
                }

                return _CurrentValue;
            }
            set
            {
                // Unlike SetCurrentValue, this setter raises no value or text events of its own;
                // listeners hear only the events of an availability change.
                this._LastUpdated = System.DateTime.Now.Ticks;
                _CurrentValue = value;
                this.SetChannelAvailability(_CurrentValue != null);
            }
        }
        /// <summary>
        /// Entry point for new readings: a non-null value always refreshes _LastUpdated, keeping
        /// the channel from expiring, but events fire only on a visible change. For example,
        /// setting 5.0 twice while available refreshes the time on the second call and raises
        /// nothing; setting null after 5.0 clears the value, makes the channel unavailable and
        /// raises the events.
        /// </summary>
        protected internal void SetCurrentValue(object val)
        {
            if (val != null)
            {
                // latest values automatically make us available 
                this._LastUpdated = System.DateTime.Now.Ticks;
    
                // A reading equal to the stored one still goes through when the channel is
                // unavailable, so it can become available again.
                if (val.Equals(this._CurrentValue) == false || this._IsAvailable == false)
                {
                    UpdateCurrentValue(val, true);
                }
            }
            else if (!object.Equals(val, this._CurrentValue) || this._IsAvailable == true)
            {
                UpdateCurrentValue(val, false);
            }
        }

        private void UpdateCurrentValue(object val, bool availability)
        {
            // Value, availability and both events are handled under the instance lock, so
            // listeners run while it is held.
            lock (this)
            {
                this._CurrentValue = val;
                this.SetChannelAvailability(availability);
                this.FireEvent(EventCurrentValue);
                this.FireEvent(EventTextValue);
            }
        }
        #endregion
        #region TextValue
        public virtual string TextValue
        {
            get 
            {
                // Any formatting failure is published and shown as the text error instead of
                // reaching the caller.
                try
                {
                    return this.ToString();
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                    return "error"; 
                }
            }
        }
        #endregion
        #region Formatting
        protected virtual string DefaultFormatString
        {
            get 
            {
                // Built once and cached; a measurement type of Speed gives the format string
                // ns.Speed.
                if (_DefaultFormatString == null)
                {
                    if (this.MeasurementType != null)
                    {
                        this._DefaultFormatString = string.Format("ns.{0}", this.MeasurementType);
                    }
                    else
                    {
                        this._DefaultFormatString = null;
                    }
                }
                return _DefaultFormatString;
            }
        }
        protected string _DefaultFormatString;
        #endregion
        #endregion

        #region Event System
        public event EventHandler TextValueChanged
        {
            add { this.OnEventHandlerAddedOrRemoved(EventTextValue, value, true); }
            remove { this.OnEventHandlerAddedOrRemoved(EventTextValue, value, false); }
        }
        public event EventHandler CurrentValueChanged
        {
            add { this.OnEventHandlerAddedOrRemoved(EventCurrentValue, value, true); }
            remove { this.OnEventHandlerAddedOrRemoved(EventCurrentValue, value, false); }
        }

        public event EventHandler IsAvailableChanged
        {
            add { this.OnEventHandlerAddedOrRemoved(ChannelBase.EventChannelIsAvailable, value, true); }
            remove { this.OnEventHandlerAddedOrRemoved(ChannelBase.EventChannelIsAvailable, value, false); }
        }

        public event EventHandler ChannelChanged
        {
            add { this.OnEventHandlerAddedOrRemoved(ChannelBase.EventChannelChanged, value, true); }
            remove { this.OnEventHandlerAddedOrRemoved(ChannelBase.EventChannelChanged, value, false); }
        }

        public event EventHandler ChannelUnitInfoChanged
        {
            add { this.OnEventHandlerAddedOrRemoved(ChannelBase.EventChannelUnitInfo, value, true); }
            remove { this.OnEventHandlerAddedOrRemoved(ChannelBase.EventChannelUnitInfo, value, false); }
        }

        /// <summary>
        /// Stamps _TimeStamp even when nobody listens. The handler is taken under the lock but
        /// invoked outside it, so handler code never runs while _ChangeEventLock is held. A
        /// throwing handler is wrapped in ChannelManagerException and published, and it stops
        /// handlers later in the same multicast list.
        /// </summary>
        protected virtual void FireEvent(object key)
        {
            try
            {
                this._TimeStamp = System.DateTime.Now.Ticks;

                EventHandler handler = null;
                lock (this._ChangeEventLock)
                {
                    if (this.myChangeEvents != null)
                    { handler = this.myChangeEvents[key] as EventHandler; }
                }

                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("Error Occured firing channel:[{0}] event.", this.ChannelName);
                ExceptionManager.Publish(new ChannelManagerException(message, ex));
            }
        }
        /// <summary>
        /// An add counts once the list exists, and a removal counts only when it changed the stored
        /// delegate, so removing a handler that was never added cannot unhook early. For example,
        /// two TextValueChanged listeners and one IsAvailableChanged listener give a count of 3,
        /// and the source is unhooked only when the last of them is removed.
        /// </summary>
        private void OnEventHandlerAddedOrRemoved(object key, Delegate value, bool add)
        {
            if (add)
            {
                bool added = false;
                lock (this._ChangeEventLock)
                {
                    if (this.myChangeEvents != null)
                    {
                        this.myChangeEvents.AddHandler(key, value);
                        added = true;
                    }
                }

                // Interlocked keeps the count right when adds and removes race, since the count
                // changes outside the lock.
                if (added && ((Interlocked.Increment(ref this._EventCount)) == 1))
                {
                    this.OnHookUpDataSourceEvents();
                }
            }
            else
            {
                bool removed = false;
                lock (this._ChangeEventLock)
                {
                    Delegate handlers = this.myChangeEvents == null ? null : this.myChangeEvents[key];
                    if (handlers != null)
                    {
                        this.myChangeEvents.RemoveHandler(key, value);
                        removed = this.myChangeEvents[key] != handlers;
                    }
                }

                if (removed && (Interlocked.Decrement(ref this._EventCount) == 0))
                {
                    this.OnUnHookDataSourceEvents();
                }
            }
        }
        /// <summary>
        /// After this, adds are ignored and FireEvent finds no handlers; the list is not recreated.
        /// </summary>
        public void ClearEventHandlers()
        {
            lock (this._ChangeEventLock)
            {
                if (this.myChangeEvents != null)
                {
                    this.myChangeEvents.Dispose();
                    this.myChangeEvents = null;
                }
            }
        }

        protected abstract void OnHookUpDataSourceEvents();
        protected abstract void OnUnHookDataSourceEvents();
        #endregion

        #region Overrides

        public override string ToString()
        {
            return ToString(null, null);
        }

        /// <summary>
        /// Reads CurrentValue, so an unavailable channel prints NullText; a null format or provider
        /// falls back to DefaultFormatString and LT.NumberFmt.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (this.CurrentValue == null || this.CurrentValue == DBNull.Value) 
            {
                return NullText;
            }

            return NauticalFormatProvider.Instance.Format(format ?? DefaultFormatString, this.CurrentValue, formatProvider ?? LT.NumberFmt);
        }

        /// <summary>
        /// Produces the ID, raw value, text with newlines escaped as \n, and OK or unavailable; any
        /// exception yields error.
        /// </summary>
        public string ToDebugInfo()
        {
            string info = "";
            try
            {
                var cv = this.CurrentValue;
                var currentValue = (cv == null)? "[null]" : cv.ToString();
                        
                info = string.Format("{0} {1} `{2}` {3}", this.ChannelID, currentValue, this.TextValue.Replace("\n", "\\n"), this.IsAvailable? "OK" : "unavailable");
            }
            catch
            {
                info = "error";
            }

            // information needed to assist in debuggging
            return info;
        }
        #endregion

        #region Referesh on unit info change
        /// <summary>
        /// Only a change for this channel's own measurement type reloads the unit info and raises
        /// the unit and text events.
        /// </summary>
        private void ChannelBase_FormattingChanged(object sender, FormatChangeEventArgs args)
        {
            // no point in repopulating the textvalue if it is not the same dimension.
            if(args.MeasurementType == this.MeasurementType)
            {
                this._ChannelUnitInfo = NauticalFormatProvider.Instance.GetUnitInfo(this._MeasurementType);
                this.UpdateDisplayFormatting(args.MeasurementType);
            }
        }
        #endregion

        #region IDisposable Members
        protected bool _IsDisposed = false;
        public void Dispose()
		{
			this.Dispose(true);
			// take us out of the finalization queue
			GC.SuppressFinalize(this);
		}
	
		protected virtual void Dispose(bool disposing)
		{
			// Releases only once; later calls just set _IsDisposed again, and with disposing false
			// nothing is released but the instance is still marked disposed. Removing a fresh
			// delegate works because delegates to the same method and target compare equal.
			// Handlers see the loss of availability before ClearEventHandlers drops them.
			lock(this)
			{
				if(this._IsDisposed == false)
				{
					if(disposing == true)
					{
                        NauticalFormatProvider.Instance.FormattingChanged -= new FormattingChangedEvent(ChannelBase_FormattingChanged);

						this.SetChannelAvailability(false);
						this.ClearEventHandlers();
					}
				}
				this._IsDisposed = true;
			}
		}
		#endregion

        /// <summary>
        /// Measures from _TimeStamp, which moves on every fired event, not from _LastUpdated, which
        /// moves on every value.
        /// </summary>
        protected long TimeSinceLastUpdate()
        {
            return System.DateTime.Now.Ticks - this._TimeStamp;
        }
    }
}
