using System.Collections;

using Torrimex.Obdatra.VoyageControl;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
	/// <summary>
	/// Channel facade for the GPSQuality channels for NMEA 2000
	/// </summary>
	public class GPSQualityNMEA2000ChannelFacade : GPSQualityChannelFacade
    {
		/// <summary>
		/// Consructor
		/// </summary>
		/// <param name="sourceChannel"></param>
		/// <param name="channelAttributes"></param>
		public GPSQualityNMEA2000ChannelFacade(IChannel sourceChannel, IDictionary channelAttributes)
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
		public GPSQualityNMEA2000ChannelFacade(string channelID, string channelName, IChannel[] sourceChannels, IDictionary channelAttributes)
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
				// Any quality without a case below, including NotSet from an unparsable value,
				// falls back to the no-fix text.
				string retVal = _NoFix;

				// The value is parsed from its string form, so anything that does not print as a
				// plain integer becomes NotSet.
				GPSQuality gpsQuality = GetGPSQuality(this.CurrentValue.ToString());

				switch (gpsQuality)
				{
					case GPSQuality.Error:
						retVal = _Error;
						break;
					case GPSQuality.NoFix:
						retVal = _NoFix;
						break;
					case GPSQuality.Valid:
						retVal = _Valid;
						break;
					case GPSQuality.Auto:
						retVal = _Auto;
						break;
					case GPSQuality.DGPS:
						retVal = _DGPS;
						break;
					case GPSQuality.ESTIMATED:
						retVal = _EstimatedMode;
						break;
					case GPSQuality.SIMULATE:
						retVal = _SimulateMode;
						break;
					case GPSQuality.MANUAL:
						retVal = _ManualInput;
						break;
				}

                return retVal;
			}
		}

		/// <summary>
		/// This class needs to map from an NMEA 2000 PGN 129029 GPS Quality Indicator to GPSQuality.
		/// </summary>
		/// <param name="nmea2000GPSQualityIndicator"></param>
		/// <returns></returns>
		public override GPSQuality GetGPSQuality(string nmea2000GPSQualityIndicator)
		{
			int nmeaGPSQualityIndicator;

			// A null, empty or non-integer string fails here and yields NotSet, unlike unknown
			// numbers, which yield NoFix.
			if (int.TryParse(nmea2000GPSQualityIndicator, out nmeaGPSQualityIndicator))
			{
				switch (nmeaGPSQualityIndicator)
				{
					case 0:
						return GPSQuality.NoFix;
					// These codes all collapse into Valid, so the text cannot tell them apart.
					case 1:
					case 3:
					case 4:
					case 5:
						return GPSQuality.Valid;
					case 2:					
						return GPSQuality.DGPS;
                    case 6:
					    return GPSQuality.ESTIMATED;
					case 7:
						return GPSQuality.MANUAL;
					case 8:
						return GPSQuality.SIMULATE;
					case 14:
						return GPSQuality.Error;
					// Unlisted codes, such as 9 to 13, 15 or negatives, count as no fix; only 14
					// maps to Error.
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
