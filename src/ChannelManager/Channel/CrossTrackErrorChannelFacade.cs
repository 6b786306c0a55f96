/*
 * Wraps one source channel as the cross track error channel and formats its numeric value as a
 * distance followed by a side letter.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;
using Torrimex.Obdatra.EventMediatorInterface;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.ChannelManager;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    public class CrossTrackErrorChannelFacade : ChannelFacade
    {
        //Public methods

        public CrossTrackErrorChannelFacade(IChannel sourceChannel, IDictionary channelAttributes)
            : base("Nav.Waypoint.Next.XTE", "Cross Track Error", new IChannel[]{sourceChannel}, channelAttributes )
        {
        }

        public override string TextValue
        {
            get
            {
                string retCharStr = null;
                // Returns null when there is no current value or when its text does not parse as a
                // double.
                if (CurrentValue != null)
                {
                    double value;
                    if (Double.TryParse(CurrentValue.ToString(), out value))
                    {
                        // A magnitude under 3 gets a blank side. Otherwise a negative value gets
                        // 'R' and a positive one 'L'. For example, -4.2 is formatted as 4.2
                        // through NauticalFormatProvider with 'R' appended, while 1.5 gets a
                        // trailing space.
                        char retChar = Math.Abs(value) < 3 ? ' ' : value < 0? 'R': 'L';
                        retCharStr = String.Format(NauticalFormatProvider.Instance, "{0:ns.DistanceLarge.-u[0.00]}{1}", Math.Abs(value), retChar);
                    }
                }
                return retCharStr;
            }
        }
    }
}
