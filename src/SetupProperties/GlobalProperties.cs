using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UnitConversion;

namespace Torrimex.Obdatra.SetupProperties
{
    /// <summary>
    /// The vessel and display setup, read from the settings once
    /// </summary>
    public class GlobalProperties
    {
        public static readonly GlobalProperties Instance = new GlobalProperties();

        private GlobalProperties()
        {
            PositionMagneticDeviation = AppSettingsHelper.Get("PositionMagneticDeviation", "0");
            SounderKeelOffset = Distance.Meters(AppSettingsHelper.GetDouble("SounderKeelOffset", 0));
            VesselStatisticsDraft = Distance.Meters(AppSettingsHelper.GetDouble("VesselStatisticsDraft", 0));
            PositionManualVariation = Angle.Degrees(AppSettingsHelper.GetDouble("PositionManualVariation", 0));
            PositionBearingMode = AppSettingsHelper.GetEnum("PositionBearingMode", BearingMode.True);
            PositionVariationSource = AppSettingsHelper.GetEnum("PositionVariationSource", VariationSource.Manual);
            SounderWaterTemperatureOffset = AppSettingsHelper.GetDouble("SounderWaterTemperatureOffset", 0);
            HeadingPriority = AppSettingsHelper.GetEnum("HeadingPriority", BearingMode.True);
        }

        public string PositionMagneticDeviation { get; private set; }

        /// <summary>
        /// Depth of the transducer below the surface
        /// </summary>
        public Distance SounderKeelOffset { get; private set; }

        public Distance VesselStatisticsDraft { get; private set; }

        public Angle PositionManualVariation { get; private set; }

        public BearingMode PositionBearingMode { get; private set; }

        public VariationSource PositionVariationSource { get; private set; }

        /// <summary>
        /// Degrees Celsius added to the measured water temperature
        /// </summary>
        public double SounderWaterTemperatureOffset { get; private set; }

        /// <summary>
        /// The heading used when the true and the magnetic heading both arrive
        /// </summary>
        public BearingMode HeadingPriority { get; private set; }
    }
}
