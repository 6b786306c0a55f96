/*
 * Parses a UDP satellites message of comma-separated key:value fields into SatelliteInfo records
 * and keeps a list of the satellites currently reported. Each record starts at an id field. When
 * the record ends, it is merged into the list under a lock: a changed entry is replaced, a new
 * valid one is added, and one that became invalid is dropped. The list is republished as an array
 * after each change, availability is cleared when the list empties, and the text value is the
 * list's size.
 */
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
        /// <summary>
        /// Modified only inside the lock taken by the UDP handler.
        /// </summary>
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

            string[] fields=null;
            string[] pair = null;
            string stringSatID = null;
            string stringInUse = null;
            string stringEle = null;
            string stringAz = null;
            string stringSnr = null;


            value = args.UDPStateVariableValue;

            fields = value.Split(',');

            // Fields are consumed in order. For example,
            // "id:5,used:1,elev:30,azimuth:120,snr:40,id:7,..." builds satellite 5 from the first
            // five fields and completes it when the next field is id:7.
            for (int field = 0; field < fields.Length; field++)
            {
                string val = fields[field];
                pair = val.Split(':');
                for (int i = 0; i < pair.Length; i++)
                {
                    // Only index 0 is tested and every match breaks, so the key is the part before
                    // the first colon and the value is the part after it. Keys are matched by
                    // substring.
                    if (i == 0 && pair[i].Contains("id"))
                    {
                        stringSatID = pair[i + 1];
                        // A new id resets the other fields, so a satellite that lacks, say, snr
                        // does not inherit the previous satellite's value.
                        stringInUse = stringEle = stringAz = stringSnr = null;
                        break;
                    }
                    else if (i == 0 && pair[i].Contains("used"))
                    {
                        stringInUse = pair[i + 1];
                        break;
                    }
                    else if (i == 0 && pair[i].Contains("elev"))
                    {
                        stringEle = pair[i + 1];
                        break;
                    }
                    else if (i == 0 && pair[i].Contains("azimuth"))
                    {
                        stringAz = pair[i + 1];
                        break;
                    }
                    else if (i == 0 && pair[i].Contains("snr"))
                    {
                        stringSnr = pair[i + 1];
                        break;
                    }

                }
                int satID;
                // a satellite's record ends at the next satellite's id or at the end of the message
                bool recordEnds = field == fields.Length - 1 || fields[field + 1].Split(':')[0].Contains("id");
                // A record is emitted only at its end and only with a numeric id. Fields that come
                // before the first id are gathered but then reset by that id.
                if (recordEnds && int.TryParse(stringSatID,out satID))
                {
                    int parsed;
                    // A missing or non-numeric elevation or azimuth becomes -1, and a missing snr
                    // becomes 0. For example, an absent elev field gives elevation -1.
                    int elevation=(int.TryParse(stringEle, out parsed)) ? parsed : -1;
                    int azimuth = (int.TryParse(stringAz, out parsed)) ? parsed : -1;
                    int snr = (int.TryParse(stringSnr, out parsed)) ? parsed : 0;
                    // Only a used value of exactly "1" counts as in use, and the status is stored
                    // as translated text.
                    string inUse = (stringInUse == "1") ? LT.Get("_satelliteStatusInUse") : LT.Get("_satelliteStatusSpare");
                    // Validity comes from the message state, so every satellite in one message
                    // shares it.
                    SatelliteInfo satellite = new SatelliteInfo(satID, snr, inUse, azimuth, elevation, args.UDPStateVariableState == UDPStateVariableState.VALID);
                    lock (_List)
                    {
                        SatelliteInfo listed = _List.Find(new SatelliteInfoFindPredicate(satellite.SatNumber).Match);
                        // A SatNumber of 0 is treated as meaning the satellite was not found in
                        // the list.
                        if (listed.SatNumber != 0)
                        {
                            // An identical record changes nothing and publishes nothing.
                            if (!satellite.Equals(listed))
                            {
                                _List.Remove(listed);
                                if (satellite.Valid)
                                {
                                    _List.Add(satellite);
                                    SetCurrentValue(_List.ToArray());
                                }
                                else
                                {
                                    // The invalid satellite has already been removed. The shorter
                                    // list is published, and availability is cleared if the list
                                    // is now empty.
                                    SetCurrentValue(_List.ToArray());
                                    AvailabilityCheck();
                                }
                            }
                        }
                        else
                        {
                            if (satellite.Valid)
                            {
                                _List.Add(satellite);
                                SetCurrentValue(_List.ToArray());
                            }
                            else
                            {
                                // An unknown satellite that arrives invalid is never stored.
                                AvailabilityCheck();
                            }
                        }
                    }
                }
            }
        }

        private void AvailabilityCheck()
        {
            // Only ever clears availability; it never sets it back on.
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
                // Reports the number of listed satellites, or "(null)" when the list is empty.
                return _List.Count > 0 ? _List.Count.ToString() : "(null)";
            }
        }
    }
}
