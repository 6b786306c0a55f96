/*
 * Shows a wrapped source channel's value as a rudder direction order name. When the channel is
 * available, its value's text is parsed as a byte. Values 0 to 2 are cast to
 * RudderDirectionOrderEnum and any other number stays Rudder_Order_Unknown. When the channel is
 * unavailable, the fixed dashed placeholder is returned.
 */
using System;
using Torrimex.Obdatra.ChannelManager.Channel;
using Torrimex.Obdatra.SimNetInterface;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
	public class RudderDirectionOrderChannelFacade : ChannelFacade
	{
        public RudderDirectionOrderChannelFacade(IChannel source, System.Collections.IDictionary attr) : base(source,attr)
        {
		}

        public override string TextValue
        {
            get
            {
                const string InvalidResult = "--.--";
                byte orderValue; 
                
                RudderDirectionOrderEnum retVal = RudderDirectionOrderEnum.Rudder_Order_Unknown;
                if (IsAvailable)
                {
                    byte.TryParse(this.CurrentValue.ToString(), out orderValue);
                    switch (orderValue)
                    {
                        case 0:
                        case 1:
                        case 2:
                            retVal = (RudderDirectionOrderEnum)orderValue;
                            break;
                    }
                    // Underscores become spaces, so Rudder_Order_Unknown reads as Rudder Order
                    // Unknown.
                    return retVal.ToString().Replace("_", " ");
                }
                return InvalidResult;
            }
        }
	}
}
