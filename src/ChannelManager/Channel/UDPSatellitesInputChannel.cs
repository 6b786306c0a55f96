using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.UDPChannelDataListener;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Toolkit.LanguageTranslation;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    internal class UDPSatellitesInputChannel : UDPInputChannel
    {        
        private List<SatelliteInfo> _List = new List<SatelliteInfo>();
     
        internal UDPSatellitesInputChannel(string channelID, string channelName, string measurementType, string stateVariableName)
            : base(channelID,channelName, measurementType,stateVariableName)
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

        [System.Reflection.Obfuscation(Feature = "renaming")]
        protected override void OnUDPStateVariableChanged(object sender, UDPStateVariableData args)
        {
            string value=string.Empty;

            string[] split=null;
            string[] split2 = null;
            string stringSatID = null;
            string stringInUse = null;
            string stringEle = null;
            string stringAz = null;
            string stringSnr = null;


            value = args.UDPStateVariableValue;

            split = value.Split(',');

            foreach (string val in split)
            {
                split2 = val.Split(':');
                for (int i = 0; i < split2.Length; i++)
                {
                    if (i == 0 && split2[i].Contains("id"))
                    {
                        stringSatID = split2[i + 1];
                        break;
                    }
                    else if (i == 0 && split2[i].Contains("used"))
                    {
                        stringInUse = split2[i + 1];
                        break;
                    }
                    else if (i == 0 && split2[i].Contains("elev"))
                    {
                        stringEle = split2[i + 1];
                        break;
                    }
                    else if (i == 0 && split2[i].Contains("azimuth"))
                    {
                        stringAz = split2[i + 1];
                        break;
                    }
                    else if (i == 0 && split2[i].Contains("snr"))
                    {
                        stringSnr = split2[i + 1];
                        break;
                    }

                }
                int satID;
                if (int.TryParse(stringSatID,out satID))
                {
                    int azimuth;
                    int elevation=(int.TryParse(stringEle, out azimuth)) ? azimuth : -1;
                    int azimuthMtrs = (int.TryParse(stringAz, out azimuth)) ? azimuth : -1;
                    int snr;
                    int snrMtrs = (int.TryParse(stringSnr, out snr)) ? snr : 0;
                    string inUse = (stringInUse == "1") ? LT.Get("_satelliteStatusInUse") : LT.Get("_satelliteStatusSpare");
                    SatelliteInfo tempSat = new SatelliteInfo(satID, snrMtrs, inUse, azimuthMtrs, elevation, args.UDPStateVariableState == UDPStateVariableState.VALID);
                    lock (_List)
                    {
                        SatelliteInfo sat = _List.Find(new SatelliteInfoFindPredicate(tempSat.SatNumber).Match);
                        if (sat.SatNumber != 0)
                        {
                            if (!tempSat.Equals(sat))
                            {
                                _List.Remove(sat);
                                if (tempSat.Valid)
                                {
                                    _List.Add(tempSat);
                                    SetCurrentValue(_List.ToArray());
                                }
                                else
                                {
                                    SetCurrentValue(_List.ToArray());
                                    AvailabilityCheck();
                                }
                            }
                        }
                        else
                        {
                            if (tempSat.Valid)
                            {
                                _List.Add(tempSat);
                                SetCurrentValue(_List.ToArray());
                            }
                            else
                            {
                                AvailabilityCheck();
                            }
                        }
                    }
                }
            }
        }

        private void AvailabilityCheck()
        {
            if (_List == null) return;
            if (_List.Count == 0)
            {
                SetChannelAvailability(false);                             
            }
        }

        public override string TextValue
        {
            get
            {
                return _List.Count > 0 ? _List.Count.ToString() : "(null)";
            }
        }
    }
}
