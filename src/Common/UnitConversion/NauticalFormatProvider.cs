/*
 * Turns channel values into display text by measurement type and keeps the bearing display state.
 * It is reached as an ICustomFormatter through GetFormat, so a call such as
 * string.Format(Instance, "{0:ns.Speed}", value) lands in Format. Format looks the type up in a
 * case-insensitive table of UnitInfo, then scales, formats and labels the value. The single shared
 * instance holds the selected heading mode and the variation availability; changing either raises
 * FormattingChanged for "Bearing" so displays can redraw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Torrimex.Obdatra.SetupProperties;

namespace Torrimex.Obdatra.Common.UnitConversion
{
    /// <summary>
    /// The units of a measurement type
    /// </summary>
    public interface IUnitConversionInformation
    {
        /// <summary>
        /// The unit of the values as channels hold them, as NCS clients receive them
        /// </summary>
        string MeasurmentInvariantNCSUnitString { get; }
    }

    public delegate void FormattingChangedEvent(object sender, FormatChangeEventArgs args);

    /// <summary>
    /// Tells which measurement type is now shown differently
    /// </summary>
    public class FormatChangeEventArgs : EventArgs
    {
        public FormatChangeEventArgs(string measurementType)
        {
            MeasurementType = measurementType;
        }

        public string MeasurementType { get; private set; }
    }

    /// <summary>
    /// How one measurement type is shown: held value times Scale, in NumberFormat, then the unit
    /// </summary>
    internal class UnitInfo : IUnitConversionInformation
    {
        internal UnitInfo(string ncsUnit, double scale, string unit, string numberFormat)
        {
            MeasurmentInvariantNCSUnitString = ncsUnit;
            Scale = scale;
            Unit = unit;
            NumberFormat = numberFormat;
        }

        /// <summary>
        /// The unit that channels hold; Scale converts from it to Unit.
        /// </summary>
        public string MeasurmentInvariantNCSUnitString { get; private set; }
        internal double Scale { get; private set; }
        internal string Unit { get; private set; }
        internal string NumberFormat { get; private set; }
    }

    /// <summary>
    /// Formats channel values for display. Format strings are "ns.&lt;MeasurementType&gt;[.&lt;options&gt;]":
    /// option "-u" leaves out the unit, "[format]" sets the number format. A value and its unit are shown on two lines.
    /// </summary>
    public class NauticalFormatProvider : IFormatProvider, ICustomFormatter
    {
        public static readonly NauticalFormatProvider Instance = new NauticalFormatProvider();

        /// <summary>
        /// Matched ordinally and case-sensitively, so "NS.Speed" gets ordinary formatting.
        /// </summary>
        private const string FormatPrefix = "ns.";

        /// <summary>
        /// Keys ignore case, so the upper-case MeasurementType names find their entries. Speed
        /// example: Scale is 1 / (1852 / 3600) ≈ 1.9438, so 5.1444 m/s shows as "10.0" kn; 3704 m
        /// as DistanceLarge shows as "2.00" NM.
        /// </summary>
        private readonly Dictionary<string, UnitInfo> _Units = new Dictionary<string, UnitInfo>(StringComparer.OrdinalIgnoreCase)
        {
            { "Scalar", new UnitInfo("", 1, "", "0.##") },
            { "Depth", new UnitInfo("m", 1, "m", "0.0") },
            { "DistanceSmall", new UnitInfo("m", 1, "m", "0.0") },
            { "DistanceLarge", new UnitInfo("m", 1 / Distance.MetersPerNauticalMile, "NM", "0.00") },
            { "Speed", new UnitInfo("m/s", 1 / Speed.Knots(1).InMetersPerSecond, "kn", "0.0") },
            { "Temperature", new UnitInfo("degC", 1, "°C", "0.0") },
            { "Bearing", new UnitInfo("deg", 1, "°T", "000") },
            { "BearingRel", new UnitInfo("deg", 1, "°", "0") },
            { "BearingPortStarboard", new UnitInfo("deg", 1, "°", "0") },
            { "Angle", new UnitInfo("deg", 1, "°", "0") },
            { "Latitude", new UnitInfo("deg", 1, "", "") },
            { "Longitude", new UnitInfo("deg", 1, "", "") },
            { "Position", new UnitInfo("deg", 1, "", "") },
            { "UTC", new UnitInfo("time", 1, "", "") },
            { "TimeLocal", new UnitInfo("time", 1, "", "") },
            { "Duration", new UnitInfo("s", 1, "s", "0") },
            { "RPM", new UnitInfo("rpm", 1, "rpm", "0") },
            { "Pressure", new UnitInfo("Pa", 1, "Pa", "0") },
            { "Percent", new UnitInfo("%", 1, "%", "0") },
            { "Rate", new UnitInfo("L/h", 1, "L/h", "0.0") },
            { "Voltage", new UnitInfo("V", 1, "V", "0.0") },
            { "CurrentElectrical", new UnitInfo("A", 1, "A", "0.0") },
            { "Volume", new UnitInfo("L", 1, "L", "0") },
            { "String", new UnitInfo("", 1, "", "") },
            { "Boolean", new UnitInfo("", 1, "", "") }
        };

        /// <summary>
        /// Starts in the configured bearing mode, read when Instance is built.
        /// </summary>
        private BearingMode _SelectedHeadingChannel = GlobalProperties.Instance.PositionBearingMode;
        private bool _MagVarAvailable;

        private NauticalFormatProvider()
        {
        }

        /// <summary>
        /// Raised with the measurement type whose display has changed
        /// </summary>
        public event FormattingChangedEvent FormattingChanged;

        public IUnitConversionInformation GetUnitInfo(string measurementType)
        {
            UnitInfo unitInfo;
            // Unknown types give null, not an exception.
            return _Units.TryGetValue(measurementType, out unitInfo) ? unitInfo : null;
        }

        /// <summary>
        /// Bearings are shown in the mode of the selected heading channel (°T or °M)
        /// </summary>
        public void UpdatedSelectedHeadingChannel(BearingMode headingChannel)
        {
            // Notifies only on a real change, so repeated calls with the same mode stay silent.
            if (_SelectedHeadingChannel != headingChannel)
            {
                _SelectedHeadingChannel = headingChannel;
                OnFormattingChanged("Bearing");
            }
        }

        public void UpdateMagVarAvailability(bool available)
        {
            if (_MagVarAvailable != available)
            {
                _MagVarAvailable = available;
                OnFormattingChanged("Bearing");
            }
        }

        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // Via string.Format the provider passed in is this instance, so numbers then use the
            // current culture.
            IFormatProvider numberFormat = formatProvider == null || formatProvider == this ? CultureInfo.CurrentCulture : formatProvider;
            UnitInfo unitInfo;
            if (arg == null || format == null || !format.StartsWith(FormatPrefix, StringComparison.Ordinal))
            {
                return arg is IFormattable ? ((IFormattable)arg).ToString(format, numberFormat) : Convert.ToString(arg, numberFormat);
            }

            // Splits at the first dot only, so a bracketed pattern may contain dots:
            // "ns.Depth.[0.00]-u" gives type "Depth" and options "[0.00]-u".
            string[] typeAndOptions = format.Substring(FormatPrefix.Length).Split(new char[] { '.' }, 2);
            string options = typeAndOptions.Length > 1 ? typeAndOptions[1] : string.Empty;
            _Units.TryGetValue(typeAndOptions[0], out unitInfo);

            if (arg is DateTime)
            {
                return ((DateTime)arg).ToString("HH:mm:ss", numberFormat);
            }
            if (!(arg is IConvertible))
            {
                // Other values use the options text as their own format, with this provider.
                return arg is IFormattable ? ((IFormattable)arg).ToString(options, this) : arg.ToString();
            }
            // Checked before the conversion so that strings are not parsed and booleans do not
            // become 1 or 0.
            if (unitInfo == null || arg is string || arg is bool)
            {
                return Convert.ToString(arg, numberFormat);
            }

            double value = Convert.ToDouble(arg, CultureInfo.InvariantCulture) * unitInfo.Scale;
            string type = typeAndOptions[0].ToUpperInvariant();
            // Example: -33.5 as Latitude gives "33°30.000'S"; 151.25 as Longitude gives
            // "151°15.000'E".
            if (type == "LATITUDE" || type == "LONGITUDE")
            {
                return FormatDegreesMinutes(value, type == "LATITUDE" ? "00" : "000", type == "LATITUDE" ? "NS" : "EW", numberFormat);
            }

            int formatStart = options.IndexOf('[');
            int formatEnd = options.IndexOf(']');
            // The pattern runs from the first '[' to the first ']'; without a valid pair the
            // type's default applies. "[]" gives an empty pattern, which double formats as
            // general. With "[0.00]-u", 3.456 as Depth shows "3.46".
            string numberPattern = formatStart >= 0 && formatEnd > formatStart ? options.Substring(formatStart + 1, formatEnd - formatStart - 1) : unitInfo.NumberFormat;
            // Bearing ignores its table unit and follows the selected heading mode; BearingRel and
            // the other types keep theirs.
            string unit = type == "BEARING" ? (_SelectedHeadingChannel == BearingMode.True ? "°T" : "°M") : unitInfo.Unit;
            string text = value.ToString(numberPattern, numberFormat);
            // "-u" counts anywhere in the options; types with an empty unit, such as Scalar,
            // return the number alone.
            return options.Contains("-u") || unit.Length == 0 ? text : text + "\n" + unit;
        }

        /// <summary>
        /// Degrees and decimal minutes with the hemisphere letter, e.g. 51°30.123'N
        /// </summary>
        private static string FormatDegreesMinutes(double value, string degreesFormat, string hemispheres, IFormatProvider numberFormat)
        {
            // Example: 10.9999999 gives 659.999994', rounded to 660.000, so the result is
            // 11°00.000' rather than 10°60.000'.
            double absolute = Math.Round(Math.Abs(value) * 60, 3) / 60; // minutes as shown, so 59.9999' carries into the degrees
            double degrees = Math.Floor(absolute);
            string text = degrees.ToString(degreesFormat, numberFormat) + "°" + ((absolute - degrees) * 60).ToString("00.000", numberFormat) + "'";
            // Index 1 (S or W) is used for negatives; zero counts as north or east.
            return text + hemispheres[value < 0 ? 1 : 0];
        }

        private void OnFormattingChanged(string measurementType)
        {
            // Copied to a local so that a handler removed between the check and the call cannot
            // leave it null; handlers run on the caller's thread.
            FormattingChangedEvent handler = FormattingChanged;
            if (handler != null)
            {
                handler(this, new FormatChangeEventArgs(measurementType));
            }
        }
    }
}
