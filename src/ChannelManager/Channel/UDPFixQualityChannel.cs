/*
 * Presents a GPS fix quality channel as translated text. TextValue takes the second character of
 * the current value's text, maps it through GetGPSQuality and picks a label. For the Auto quality
 * it also reads the Nav.GSAFixMode user channel from the ChannelManager singleton to tell plain,
 * 2D and 3D fixes apart. The labels are looked up once, when the type is first used, and held as
 * static strings from then on.
 */
using System;
using Torrimex.Obdatra.ChannelManager;
using Torrimex.Obdatra.ChannelManager.Channel;
using Torrimex.Obdatra.SimNetInterface;
using Torrimex.Obdatra.VoyageControl;
using Torrimex.Toolkit.LanguageTranslation;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    /// <summary>
    /// Holds the GPS Quality which is indicated in the GGA message defined in 
    /// NMEA - 0183.
    /// </summary>
    public class UDPFixQualityChannel : UDPInputChannel
    {

        static readonly string _NoFix = LT.Get("_gps0");
        static readonly string _Acquiring = LT.Get("_gps1");
        static readonly string _Valid = LT.Get("_gps2");
        static readonly string _Auto = LT.Get("_gps3(1)");
        static readonly string _Auto2D = LT.Get("_gps32");
        static readonly string _Auto3D = LT.Get("_gps33");
        static readonly string _DGPS = LT.Get("_gps4");

        public override string TextValue
        {
            get
            {
                string retval = _NoFix;
                // A null current value is replaced by LT.NoValue before it is converted to text.
                string fix = (this.CurrentValue ?? LT.NoValue).ToString();
                // Only the character at index 1 is examined: for "A3" the digit 3 gives Auto, and
                // text of length 0 or 1 counts as NoFix.
                GPSQuality qual = fix.Length > 1 ? GetGPSQuality(fix.Substring(1, 1)) : GPSQuality.NoFix;
                // NotSet, returned for a non-digit character, has no case here and keeps the
                // _NoFix default set above.
                switch (qual)
                {
                    case GPSQuality.Valid:
                        retval = _Valid;
                        break;
                    case GPSQuality.Auto:
                        IChannel gsaChannel =
                            ChannelManager.Instance.GetUserChannelByID("Nav.GSAFixMode");
                        if (gsaChannel != null && gsaChannel.IsAvailable)
                        {
                            // GSA modes 1, 2 and 3 select the plain, 2D and 3D labels; any other
                            // number leaves the _NoFix default.
                            int gsaValue = Convert.ToInt32(gsaChannel.CurrentValue);
                            switch (gsaValue)
                            {
                                case 1:
                                    retval = _Auto;
                                    break;
                                case 2:
                                    retval = _Auto2D;
                                    break;
                                case 3:
                                    retval = _Auto3D;
                                    break;
                            }
                        }
                        else
                        {
                            // Without an available GSA channel the plain Auto label is used.
                            retval = _Auto;
                        }
                        break;
                    case GPSQuality.DGPS:
                        retval = _DGPS;
                        break;
                    case GPSQuality.NoFix:
                        retval = _NoFix;
                        break;
                    case GPSQuality.Acquiring:
                        retval = _Acquiring;
                        break;
                }
                return retval;
            }
        }

        /// <summary>
        /// Parses a string representation of a GPS Quality
        /// </summary>
        public static GPSQuality GetGPSQuality(string s)
        {
            // Digits 1 to 4 map to Acquiring, Valid, Auto and DGPS. Any other integer, including
            // 0, is NoFix, and text that is not an integer is NotSet, so "7" gives NoFix and "x"
            // gives NotSet.
            int intVal;
            bool parsed = int.TryParse(s,out intVal);
            if (parsed)
            {
                switch (intVal)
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
            return GPSQuality.NotSet;
        }

        internal UDPFixQualityChannel(string channelID, string channelName, string measurementType, string stateVariableName)
            : base(channelID, channelName, measurementType, stateVariableName)
        {
        }

        protected override void OnHookUpDataSourceEvents()
        {
            base.OnHookUpDataSourceEvents();
        }

        protected override void OnUnHookDataSourceEvents()
        {
            base.OnUnHookDataSourceEvents();
        }


    }
}
