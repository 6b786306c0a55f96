using System;
using System.Collections;

using Torrimex.Obdatra.VoyageControl;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
	/// <summary>
	/// Channel facade for the GPSQuality channels for NMEA 0183
	/// </summary>
	public class GPSQualityNMEA0183ChannelFacade : GPSQualityChannelFacade
    {
		/// <summary>
		/// Consructor
		/// </summary>
		/// <param name="sourceChannel"></param>
		/// <param name="channelAttributes"></param>
		public GPSQualityNMEA0183ChannelFacade(IChannel sourceChannel, IDictionary channelAttributes)
			: base(sourceChannel, channelAttributes)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="channelID"></param>
		/// <param name="channelName"></param>
		/// <param name="sourceChannels"></param>
		/// <param name="channelAttributes"></param>
		public GPSQualityNMEA0183ChannelFacade(string channelID, string channelName, IChannel[] sourceChannels, IDictionary channelAttributes)
			: base(channelID, channelName, sourceChannels, channelAttributes)
		{
		}

		/// <summary>
		/// Returns a text description of the GPS Quality
		/// </summary>
		public override string TextValue
		{
			get
			{
				// NotSet and any quality without its own case fall through to the no-fix text.
				string retVal = _NoFix;

				GPSQuality gpsQuality = GetGPSQuality(this.CurrentValue.ToString());

				switch (gpsQuality)
				{
					case GPSQuality.Valid:
						retVal = _Valid;
						break;
					case GPSQuality.Auto:
						// Auto is refined by the "Nav.GSAFixMode" channel: 1, 2 and 3 pick plain,
						// 2D and 3D. Any other fix-mode number leaves the no-fix text.
						IChannel gsaFixMode = ChannelManager.Instance.GetUserChannelByID("Nav.GSAFixMode");

						if (gsaFixMode != null && gsaFixMode.IsAvailable)
						{
							switch (Convert.ToInt32(gsaFixMode.CurrentValue))
							{
								case 1:
									retVal = _Auto;
									break;
								case 2:
									retVal = _Auto2D;
									break;
								case 3:
									retVal = _Auto3D;
									break;
							}
						}
						else
						{
							// If no GSA fix mode data is available, report plain automatic mode
							retVal = _Auto;
						}

						break;
					case GPSQuality.DGPS:
						retVal = _DGPS;
						break;
					case GPSQuality.NoFix:
						retVal = _NoFix;
						break;
					case GPSQuality.Acquiring:
						retVal = _Acquiring;
						break;
				}

				return retVal;
			}
		}

		/// <summary>
		/// This class needs to map from an NMEA 0183 GPS Quality Indicator to GPSQuality.
		/// </summary>
		/// <param name="nmea0183GPSQualityIndicator"></param>
		/// <returns></returns>
		public override GPSQuality GetGPSQuality(string nmea0183GPSQualityIndicator)
		{
			int nmeaGPSQualityIndicator;

			// Indicator mapping: 1 is Acquiring, 2 Valid, 3 Auto and 4 DGPS. 0 and any other
			// integer give NoFix, and non-integer text gives NotSet.
			if (int.TryParse(nmea0183GPSQualityIndicator, out nmeaGPSQualityIndicator))
			{
				switch (nmeaGPSQualityIndicator)
				{
					case 2:
						return GPSQuality.Valid;
					case 3:
						return GPSQuality.Auto;
					case 4:
						return GPSQuality.DGPS;
					case 1:
						return GPSQuality.Acquiring;
					default:
						return GPSQuality.NoFix;
				}
			}
			else
			{
				// Return an arbitrary value that will give an invalid quality indicator
				return GPSQuality.NotSet;
			}
		}
	}
}
