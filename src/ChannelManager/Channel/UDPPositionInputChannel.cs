/*
 * Builds a position channel from two UDP state variables named Latitude and Longitude. It
 * subscribes to both at construction and keeps one Position, and each valid update changes one
 * coordinate of it. The whole position is published after every valid update, while an invalid
 * update clears the value and marks the channel unavailable.
 */
using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Obdatra.UDPChannelDataListener;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    internal class UDPPositionInputChannel : UDPInputChannel
    {
        #region  Attributes
        string _LatStateVariableName;
        string _LonStateVariableName;      
        /// <summary>
        /// Persists across updates, so each message changes just one coordinate. Until a longitude
        /// has arrived, the published Lon is 0.
        /// </summary>
        private Position _Position = new Position();  
        #endregion
        #region Constructor
        internal UDPPositionInputChannel(string channelID, string channelName, string measurementType)
            : base(channelID,channelName, measurementType,string.Empty)
        {
            _LatStateVariableName = "Latitude";
            _LonStateVariableName = "Longitude";

            UDPChannelDataListenerFacade.Subscribe(this, _LatStateVariableName, _LonStateVariableName);
        }
        #endregion
        #region Instance Methods

        protected override void OnHookUpDataSourceEvents()
        {           
            base.OnHookUpDataSourceEvents();
        }

        protected override void OnUnHookDataSourceEvents()
        {
            base.OnUnHookDataSourceEvents();
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        protected override void OnUDPStateVariableChanged(object sender, UDPStateVariableData args)
        {

            // Availability is set before the variable name is checked, so any valid update makes
            // the channel available.
            if (args.UDPStateVariableState == UDPStateVariableState.VALID)
            {
                SetChannelAvailability(true);
            }
            else
            {
                SetCurrentValue(null);
                SetChannelAvailability(false);
                return;
            }

            if (args.UDPStateVariableName == _LatStateVariableName)
            {
                // Parsed with the invariant culture, so a decimal point is expected regardless of
                // the user's locale.
                _Position.Lat = Convert.ToDouble(args.UDPStateVariableValue, CultureInfo.InvariantCulture);
            }

            if (args.UDPStateVariableName == _LonStateVariableName)
            {
                _Position.Lon = Convert.ToDouble(args.UDPStateVariableValue, CultureInfo.InvariantCulture);
            }
            // Published even when neither name matched, in which case the unchanged position is
            // republished.
            SetCurrentValue(_Position);
                       
        }
        #endregion
    }
}
