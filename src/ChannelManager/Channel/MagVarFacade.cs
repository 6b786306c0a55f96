using System.Collections;
using System.Collections.Generic;
using Timers = System.Timers;
using LT = Torrimex.Toolkit.LanguageTranslation.LT;


namespace Torrimex.Obdatra.ChannelManager.Channel
{
	/// <summary>
	/// This class is needed to support the special nature of the calculated magnetic variation
	/// Calculated magnetic variation is allowed to continue running even when the GPS is unavailable
	/// under these circumstances we need to start a timer to fire off an event to all channel listeners every
	/// x seconds to get the current magnetic variation as based off the last vessel position
	/// </summary>
	public class MagVarChannelFacade : ChannelFacade
	{
		private Timers.Timer _Timer;

		/// <summary>
		/// constructor for calculated magnetic variation
		/// calls base facade constructor
		/// sets up and configures timer
		/// </summary>
		/// <param name="sources"></param>
		/// <param name="attributes"></param>
		public MagVarChannelFacade(IChannel[] sources, IDictionary attributes) : base(ChannelNames.CalculatedMagneticVariation, "Magnetic Variation", sources, attributes)
		{
			// The timer starts in the constructor and calls Notify every 7500 ms, whether or not
			// any source channel changes.
			this._Timer = new Timers.Timer();
			this._Timer.Interval = 7500; // every 7.5 seconds
			this._Timer.Elapsed += new Timers.ElapsedEventHandler(_Timer_Elapsed);
			this._Timer.Start();
		}

		/// <summary>
		/// sends notification
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _Timer_Elapsed(object sender, Timers.ElapsedEventArgs e)
		{
			// under normal operation this timer event will be fired regardless of the behaviour of the other channels
			// it must notify that calculated mag variation is still shown as available 
			// but it must also ask for an update for new patterns of change in the wider channel facade
			this.Notify();
		}

		/// <summary>
		/// stops the timer with the facade
		/// </summary>
		protected override void Dispose(bool IsDisposing)
		{
			// The timer is disposed only on an explicit Dispose, not from a finalizer.
			if (IsDisposing)
				this._Timer.Dispose();
			base.Dispose(IsDisposing);
		}

		/// <summary>
		/// formats string appropriately for calculated mag var when no GPS available
		/// </summary>
		public override string TextValue
		{
			get
			{
				// This string is held in the ChannelFacade, since it is cross channel, we look at it's current value
				// and this should return the last used magnetic variation value
				double d;
				// A numeric current value is used first. Otherwise the listener's CalculatedMagVar
				// is used, and if that has no value, NullText is returned.
				if (double.TryParse(this.CurrentValue.ToString(), out d))
				{
					return Format(d);
				}
				else
				{
					double? variation = Torrimex.Obdatra.Nmea2000.Nmea2000ChannelDataListener.Instance.CalculatedMagVar; 
					if (variation.HasValue)
					{
						//Working out if negative and adding E or W etc
						return Format((double) variation);
					}
					else
						return ChannelBase.NullText;
				}
			}
		}

		// reformatted from GetDegreesString
		// tweaked for legibilty and so that outliers are equal so not shown as +/- 0.0°
		private static string Format( double f )
		{
			string fmt = "0.0";					// outlier format
			string ds = f.ToString(fmt);		// inlier
			// Anything that formats as exactly "0.0", for example 0.02, is shown as zero with no E
			// or W suffix.
			if (ds == fmt)	// small enough to show as an outlier
				return string.Format("0" + LT.DecimalSeparator + "0°");		// this just looks better
			else
				ds = f.ToString(fmt, LT.NumberFmt);
			// Zero and positive values are East, negatives West. For example, 12.34 gives "12.3°E"
			// and -12.34 gives "-12.3", so Substring(1) drops the minus to give "12.3°W".
			return !(f < 0) ? ds + "°E" : ds.Substring(1) + "°W";
		}
	}
}
