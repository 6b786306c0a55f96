using System;
using Torrimex.Obdatra.EventMediatorPublishableEvents;

namespace Torrimex.Obdatra.ChannelManager
{
    /// <summary>
    /// SatelliteInfo find predicate for List<SatelliteInfo>.Find method.
    /// </summary>
    public class SatelliteInfoFindPredicate
    {
        private int _SatNumber;

        /// <summary>
        /// Satellite number as per GSV sentence.
        /// </summary>
        public int SatNumber
        {
            get { return _SatNumber; }
            set { _SatNumber = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="satNumber">Satellite number as per GSV sentence.</param>
        public SatelliteInfoFindPredicate(int satNumber)
        {
            _SatNumber = satNumber;
        }

        /// <summary>
        /// The match property, will be set to IsMatch and send to List<SatelliteInfo>.Find method.
        /// </summary>
        public Predicate<SatelliteInfo> Match
        {
            // Each read returns a new delegate bound to this instance, so it reads SatNumber when
            // matching; changing SatNumber lets one predicate serve several searches.
            get { return new Predicate<SatelliteInfo>(IsMatch); }
        }

        /// <summary>
        /// IsMatch method to provide satellite number as parameter.
        /// Used to find a satellite info in a satellite info list.
        /// </summary>
        /// <param name="data">SatelliteInfo data to be matched against the predicate.</param>
        /// <returns>True if data.SatNumber equals the predicate's SatNumber property.</returns>
        private bool IsMatch(SatelliteInfo data)
        {
            // Matches on satellite number only and ignores other fields, so List.Find returns the
            // first entry with that number.
            return data.SatNumber.Equals(SatNumber);
        }
    }
}
