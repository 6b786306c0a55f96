/*
 * Wraps a ChannelFacade for the GPS fix-quality channel: source selection and events come from the
 * base class, while this class gates the text shown and turns the current value into a GPSQuality.
 * TextValue shows the selected source's text only for the GPS or WAAS fix-quality sources;
 * GPSQuality hands CurrentValue's string to GetGPSQuality.
 */
using System.Collections.Generic;
using System.Collections;
using Timers = System.Timers;
using FixQualitySource = Torrimex.Obdatra.Common.FixQualitySource;
using LT = Torrimex.Toolkit.LanguageTranslation.LT;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
	/// <summary>
	/// This is the main channel wrapper class. responsible for faxading multiple channels with the same measurement
	/// type to return a preferred source. IE. heading sensor when compass not available
	/// </summary>
	public class GPSQualityChannelFacade : ChannelFacade
	{
		#region GPSQuality Channel facade
		protected VoyageControl.GPSQuality _GPSQuality = VoyageControl.GPSQuality.NotSet;
		#endregion
		
		#region setup enum strings
		protected readonly string _NoFix = LT.Get("_gps0");
		protected readonly string _Acquiring = LT.Get("_gps1");
		protected readonly string _Valid = LT.Get("_gps2");
		protected readonly string _Auto = LT.Get("_gps3(1)");
		protected readonly string _Auto2D = LT.Get("_gps32");
		protected readonly string _Auto3D = LT.Get("_gps33");
		protected readonly string _DGPS = LT.Get("_gps4");
		protected readonly string _SimulateMode = LT.Get("_gpsSimulateMode");
		protected readonly string _ManualInput = LT.Get("_gpsManualInput");
		protected readonly string _Error = LT.Get("_gpsError");
		protected readonly string _EstimatedMode = LT.Get("_gpsEstimatedMode");
		#endregion

		/// <summary>
		/// Read once when the instance is built, so a later change to the app setting does not
		/// affect an existing facade.
		/// </summary>
		protected Common.FixQualitySource _FixQualitySource = Common.AppSettingsHelper.FixQualitySource;

		public GPSQualityChannelFacade(IChannel sourceChannel, IDictionary channelAttributes)
			:base(sourceChannel, channelAttributes)
		{}
		
		public GPSQualityChannelFacade(string channelID, string channelName, IChannel [] sourceChannels, IDictionary channelAttributes) 
			: base(channelID, channelName, sourceChannels, channelAttributes)
		{}

		public override string TextValue
		{
			get
			{
				// Any other source, including unlisted enum values, yields NullText even when the
				// selected channel has data.
				switch (_FixQualitySource)
				{
					case FixQualitySource.GPS:
					case FixQualitySource.WAAS:
						return this.FacadeChannel.TextValue;

					default:
						return ChannelBase.NullText;
				}
			}
		}


		public virtual VoyageControl.GPSQuality GetGPSQuality(string s)
		{
			// Requires the selected source to be a GPSQualityChannelFacade itself; otherwise the
			// cast throws InvalidCastException.
			return ((GPSQualityChannelFacade)this.FacadeChannel).GetGPSQuality(s);
		}

		public VoyageControl.GPSQuality GPSQuality
		{
			// When no source is selected, CurrentValue is the string "(null)", and that string is
			// what GetGPSQuality receives.
			get { return this.GetGPSQuality(this.CurrentValue.ToString()); }
		}
	}
}
