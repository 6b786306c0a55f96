/*
 * Holds a latitude/longitude pair as a serializable value type. It formats the pair either as
 * rounded, comma-separated numbers or through a provider that supplies an ICustomFormatter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    [Serializable]
    public struct Position : System.IFormattable
    {
        double _Lat;
        double _Lon;
     
        public double Lat
        {
            get { return _Lat; }
            set { _Lat = value; }
        }
        public double Lon
        {
            get { return _Lon; }
            set { _Lon = value; }
        }

        [Obsolete("Don't think this is used any more")]
        public void SetPosition(double Lat, double Lon)
        {
            this.Lat = Lat;
            this.Lon = Lon;
        }

        public override string ToString()
        {
            // Rounds each coordinate to 4 decimals using the current culture's number format. For
            // example, 51.123456 and -1.98764 give "51.1235,-1.9876".
            return String.Format("{0},{1}", System.Math.Round(Lat,4), System.Math.Round(Lon,4));
        }

        #region IFormattable Members

        string System.IFormattable.ToString(string format, IFormatProvider formatProvider)
        {
            if (formatProvider != null)
            {
                // See if this something we can handle ourselves
                // If so return a formatted string
                if (formatProvider.GetFormat(typeof(ICustomFormatter)) != null)
                {
                    // Builds the format string on each call. With format "x", the inner Format
                    // yields "{0:ns.Latitude.x}\n{1:ns.Longitude.x}" (the doubled braces become
                    // single), so latitude and longitude land on separate lines.
                    return string.Format(formatProvider, String.Format("{{0:ns.Latitude.{0}}}\n{{1:ns.Longitude.{0}}}", format), Lat, Lon);
                }
            }
            // Without a provider, or with one lacking an ICustomFormatter, the format is ignored
            // and the plain rounded form is returned.
            return this.ToString();
        }

        #endregion
    }

}
