/*
 * Exposes the satellites variable from SimNetVariables as a channel. It copies the variable's
 * value and validity into the channel at construction, and again whenever the variable's value or
 * validity changes. It reports the length of the value as text, and Dispose detaches both handlers
 * before the base dispose runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.SimNetInterface;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
	public class Nmea2000SatellitesInputChannel : Nmea2000InputChannel
	{
		SimVarSatellites _Sat;
		internal Nmea2000SatellitesInputChannel(IChannelData channelData)
			: base(channelData, SimNetVariables.varSatellites)
		{
			_Sat = SimNetVariables.varSatellites;
			// Syncs the initial state before subscribing, so the channel is correct even if no
			// change event ever fires.
			SatellitesCheck();
			_Sat.ValueChanged += new EventHandler(Sat_ValueChanged);
			_Sat.ValidChanged += new EventHandler(Sat_ValueChanged);
		}

		private void Sat_ValueChanged(object sender, EventArgs e)
		{
			// Both events funnel into the override below, which rereads the variable rather than
			// using any event data.
			OnVariableValueChanged(this,null);
		}

		private void SatellitesCheck()
		{
			if (SimNetVariables.varSatellites.Valid)
			{
				SetCurrentValue(SimNetVariables.varSatellites.Value);
				SetChannelAvailability(true);
			}
			else
			{
				SetCurrentValue(null);
				SetChannelAvailability(false);
			}
		}

		protected override void OnVariableValueChanged(object sender, SimVarNum simVarNum)
		{
			SatellitesCheck();
		}

		public override string TextValue
		{
			get
			{
				// Gives the length of the satellites value, or "(null)" when the channel is
				// unavailable.
				return IsAvailable ? SimNetVariables.varSatellites.Value.Length.ToString() : "(null)";
			}
		}

		protected override void Dispose(bool disposing)
		{
			lock (this)
			{
				// Handlers are removed only on the first explicit dispose, but base.Dispose is
				// called in every case.
				if (!_IsDisposed)
				{
					if (disposing)
					{
						_Sat.ValueChanged -= new EventHandler(Sat_ValueChanged);
						_Sat.ValidChanged -= new EventHandler(Sat_ValueChanged);					
					}
				}
				base.Dispose(disposing);
			}
		}	
	}
}
