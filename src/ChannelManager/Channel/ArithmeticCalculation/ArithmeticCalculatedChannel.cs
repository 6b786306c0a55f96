using System;
using System.Collections.Generic;
using System.Collections;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;

namespace Torrimex.Obdatra.ChannelManager.Channel.ArithmeticCalculation
{
    /// <summary>
    /// Class which encapsulates a single calculation with calls to provide
    /// a list of channels which need to be monitored for changes, and a
    /// call to actually perform the calculation
    /// </summary>
    internal class Calculation
    {
        /// <summary>
        /// The operator used both to combine child results and to fold this calculation's own
        /// channels and constants.
        /// </summary>
        private readonly OperatorType Operator;
        private readonly Calculation[] ChildCalculations;
        private readonly IChannel[] Channels;
        /// <summary>
        /// When set, constants are folded in after every channel, so they always act as the last
        /// operands.
        /// </summary>
        private readonly double[] Constants;

        /// <summary>
        /// Add all child channels of this calculation, plus all the channels on which
        /// this calculation directly relies into a list
        /// </summary>
        /// <returns>A list of all child channels, plus the channels directly relied on</returns>
        public IList ChildChannels
        {
            get
            {
                // A new list is built on every read. A channel referenced in more than one place
                // appears once per reference, because duplicates are not removed.
                return AddChildChannels(new ArrayList());
            }
        }

        /// <summary>
        /// See ChildChannels
        /// </summary>
        /// <param name="chans">Partial list of all child channels</param>
        /// <returns>List of all child channels</returns>
        private IList AddChildChannels(ArrayList chans)
        {
            // Add direct children
            if (Channels != null)
            {
                // Own channels are listed before any nested ones, so the order is depth-first with
                // the parent first.
                chans.AddRange(Channels);
            }

            // Add child channel children
            if (ChildCalculations != null)
            { 
                foreach (Calculation calc in ChildCalculations)
                {
                    // The same list is passed down, so every level appends to one shared result.
                    calc.AddChildChannels(chans);
                }
            }

            return chans;
        }

        /// <summary>
        /// Base constructor
        /// </summary>
        /// <param name="op">Operation to be performed</param>
        private Calculation(OperatorType op)
        {
            // Starts with no operands. Each public constructor then fills in one or both arrays.
            Operator = op;
            ChildCalculations = null;
            Constants = null;
            Channels = null;
        }

        /// <summary>
        /// Constructor with child calculations
        /// </summary>
        /// <param name="op">Operation to be performed</param>
        /// <param name="childCalculations">Child calculations</param>
        public Calculation(OperatorType op, params Calculation[] childCalculations)
            : this(op)
        {
            // With no arguments, params gives an empty array, and Calculate then adds no operands
            // from children.
            ChildCalculations = childCalculations;
        }

        /// <summary>
        /// Constructor with channels
        /// </summary>
        /// <param name="op">Operation to be performed</param>
        /// <param name="channels">All (non-constant) channels which will be operated on</param>
        public Calculation(OperatorType op, params IChannel[] channels)
            : this(op)
        {
            // Null entries are rejected here, so Calculate can read each channel without checking
            // it.
            foreach (IChannel chan in channels)
            {
                if (chan == null)
                {
                    throw new NullReferenceException("Attempted to create a calculation with a null channel");
                }
            }

            Channels = channels;
        }

        /// <summary>
        /// Constructor with channels and child calculations
        /// </summary>
        /// <param name="op">Operation to be performed</param>
        /// <param name="channels">All (non-constant) channels which will be operated on</param>
        /// <param name="childCalculations">Child calculations</param>
        public Calculation(OperatorType op, IChannel channels, params Calculation[] childCalculations)
            : this(op)
        {
            // The single channel is wrapped so the array loops handle it. Children are still
            // evaluated first, so with Subtraction the result is (child result) minus this
            // channel.
            Channels = new IChannel[1] { channels };
            ChildCalculations = childCalculations;
        }

        /// <summary>
        /// Calculates the result
        /// </summary>
        /// <param name="Value">Result of the calculation is returned here</param>
        /// <returns>Indicates whether a valid result was possible</returns>
        public bool Calculate(ref double Value)
        {
            // A fresh flag per top-level call makes the first operand seed the result instead of
            // being combined with the 0.0 the caller passed in.
            bool InitialValueSet = false;
            return Calculate(ref Value, ref InitialValueSet);
        }

        /// <summary>
        /// Calculates the result
        /// </summary>
        /// <param name="Value">Result of the calculation is returned here</param>
        /// <param name="InitialValueSet">Has the initial value been set? This flag ensures that all channels are correctly operated on by the desired operator. O/w, 
        ///                               for example, a division operation between just 2 channels ends up dividing an initial (invalid) value of 0 by the first
        ///                               channel and then the 2nd channel by the firstand not the firstand the 2nd!</param>
        /// <returns>Indicates whether a valid result was possible</returns>
        private bool Calculate(ref double Value, ref bool InitialValueSet)
        {
            // First do child calculations, each on its own, combining their results with this operator
            if (ChildCalculations != null)
            {
                foreach (Calculation calc in ChildCalculations)
                {
                    // Each child runs through the public overload with its own flag, so it applies
                    // its own operator internally and hands back a single number.
                    double ChildValue = 0.0;
                    if (calc.Calculate(ref ChildValue) == false)
                    {
                        // Any failing child aborts the whole calculation. Value may already hold a
                        // partial result, so callers must ignore it when false is returned.
                        return false;
                    }

                    // The first child seeds the value. For Division with children 10 and 2 this
                    // gives 10 / 2 = 5, not 0 / 10 / 2 = 0. Double division by zero gives Infinity
                    // or NaN rather than throwing.
                    Value = !InitialValueSet ? ChildValue : Operator switch
                    {
                        OperatorType.Addition => Value + ChildValue,
                        OperatorType.Subtraction => Value - ChildValue,
                        OperatorType.Multiplication => Value * ChildValue,
                        _ => Value / ChildValue
                    };
                    // Stays true into the own-operand step below, so channels and constants
                    // continue the same chain.
                    InitialValueSet = true;
                }
            }

            // Now do own calculation using the specified method
            switch (Operator)
            {
                // Own operands are applied after the child results, so children are always the
                // leftmost operands.
                case OperatorType.Addition:
                    return CalculateAdd(ref Value, ref InitialValueSet);
                case OperatorType.Subtraction:
                    return CalculateSubtract(ref Value, ref InitialValueSet);
                case OperatorType.Multiplication:
                    return CalculateMultiply(ref Value, ref InitialValueSet);
                case OperatorType.Division:
                    return CalculateDivide(ref Value, ref InitialValueSet);
                default:
                    // Only reachable for an operator outside the four handled cases. Child results
                    // have already been divided by the default branch above before this throws.
                    string ErrorMessage = string.Format("Enum value {0} not implemented!", Operator);
                    throw new NotImplementedException(ErrorMessage);
            }
        }

        /// <summary>
        /// Calculates a sum
        /// </summary>
        /// <param name="Accumulator">The sum is returned here</param>
        /// <param name="InitialValueSet">Has the initial value been set? This flag ensures that all channels are correctly operated on by the desired operator. O/w, 
        ///                               for example, a division operation between just 2 channels ends up dividing an initial (invalid) value of 0 by the first
        ///                               channel and then the 2nd channel by the firstand not the firstand the 2nd!</param>
        /// <returns>Indicates whether a valid result was possible</returns>
        private bool CalculateAdd(ref double Accumulator, ref bool InitialValueSet)
        {
            // Both arrays may be null. If there are no children, channels or constants, true is
            // returned and Accumulator is left as it was passed in.
            if (Channels != null)
            {
                foreach (IChannel chan in Channels)
                {
                    // Reading IsAvailable can itself expire a stale channel, so a channel may drop
                    // out here between updates.
                    if (chan.IsAvailable)
                    {
                        if (!InitialValueSet)
                        {
                            Accumulator = Convert.ToDouble(chan.CurrentValue);
                        }
                        else
                        {
                            Accumulator += Convert.ToDouble(chan.CurrentValue);
                        }

                        InitialValueSet = true;
                    }
                    else
                    {
                        // One unavailable channel fails the whole sum. Channels already added stay
                        // in Accumulator.
                        return false;
                    }
                }
            }

            if (Constants != null)
            {
                foreach (double constant in Constants)
                {
                    if (!InitialValueSet)
                    {
                        Accumulator = constant;
                    }
                    else
                    {
                        Accumulator += constant;
                    }
                    InitialValueSet = true;
                }
            }

            return true;
        }

        /// <summary>
        /// Calculates a difference
        /// </summary>
        /// <param name="Accumulator">The difference is returned here</param>
        /// <param name="InitialValueSet">Has the initial value been set? This flag ensures that all channels are correctly operated on by the desired operator. O/w, 
        ///                               for example, a division operation between just 2 channels ends up dividing an initial (invalid) value of 0 by the first
        ///                               channel and then the 2nd channel by the firstand not the firstand the 2nd!</param>
        /// <returns>Indicates whether a valid result was possible</returns>
        private bool CalculateSubtract(ref double Accumulator, ref bool InitialValueSet)
        {
            if (Channels != null)
            {
                // Order matters: the first operand minus all the rest. Channels 10 and 3 with
                // constant 2 give 10 - 3 - 2 = 5.
                foreach (IChannel chan in Channels)
                {
                    if (chan.IsAvailable)
                    {
                        if (!InitialValueSet)
                        {
                            Accumulator = Convert.ToDouble(chan.CurrentValue);
                        }
                        else
                        {
                            Accumulator -= Convert.ToDouble(chan.CurrentValue);
                        }

                        InitialValueSet = true;
                    }
                    else
                    {
                        // One unavailable channel fails the calculation, leaving a partial
                        // difference in Accumulator.
                        return false;
                    }
                }
            }

            if (Constants != null)
            {
                foreach (double constant in Constants)
                {
                    if (!InitialValueSet)
                    {
                        Accumulator = constant;
                    }
                    else
                    {
                        Accumulator -= constant;
                    }
                    InitialValueSet = true;
                }
            }

            return true;
        }

        /// <summary>
        /// Calculates a product
        /// </summary>
        /// <param name="Accumulator">The product is returned here</param>
        /// <param name="InitialValueSet">Has the initial value been set? This flag ensures that all channels are correctly operated on by the desired operator. O/w, 
        ///                               for example, a division operation between just 2 channels ends up dividing an initial (invalid) value of 0 by the first
        ///                               channel and then the 2nd channel by the firstand not the firstand the 2nd!</param>
        /// <returns>Indicates whether a valid result was possible</returns>
        private bool CalculateMultiply(ref double Accumulator, ref bool InitialValueSet)
        {
            if (Channels != null)
            {
                // Same seeding rule as addition. The first operand replaces the accumulator so the
                // initial 0.0 does not zero the product.
                foreach (IChannel chan in Channels)
                {
                    if (chan.IsAvailable)
                    {
                        if (!InitialValueSet)
                        {
                            Accumulator = Convert.ToDouble(chan.CurrentValue);
                        }
                        else
                        {
                            Accumulator *= Convert.ToDouble(chan.CurrentValue);
                        }

                        InitialValueSet = true;
                    }
                    else
                    {
                        // One unavailable channel fails the calculation, leaving a partial product
                        // in Accumulator.
                        return false;
                    }
                }
            }

            if (Constants != null)
            {
                foreach (double constant in Constants)
                {
                    if (!InitialValueSet)
                    {
                        Accumulator = constant;
                    }
                    else
                    {
                        Accumulator *= constant;
                    }
                    InitialValueSet = true;
                }
            }

            return true;
        }

        /// <summary>
        /// Calculates a division
        /// </summary>
        /// <param name="Accumulator">The division result is returned here</param>
        /// <param name="InitialValueSet">Has the initial value been set? This flag ensures that all channels are correctly operated on by the desired operator. O/w, 
        ///                               for example, a division operation between just 2 channels ends up dividing an initial (invalid) value of 0 by the first
        ///                               channel and then the 2nd channel by the firstand not the firstand the 2nd!</param>
        /// <returns>Indicates whether a valid result was possible</returns>
        private bool CalculateDivide(ref double Accumulator, ref bool InitialValueSet)
        {
            if (Channels != null)
            {
                // The first operand is the dividend. Channels 12 and 3 with constant 2 give 12 / 3
                // / 2 = 2.
                foreach (IChannel chan in Channels)
                {
                    if (chan.IsAvailable)
                    {
                        if (!InitialValueSet)
                        {
                            Accumulator = Convert.ToDouble(chan.CurrentValue);
                        }
                        else
                        {
                            Accumulator /= Convert.ToDouble(chan.CurrentValue);
                        }

                        InitialValueSet = true;
                    }
                    else
                    {
                        // One unavailable channel fails the calculation, leaving a partial
                        // quotient in Accumulator.
                        return false;
                    }
                }
            }

            if (Constants != null)
            {
                foreach (double constant in Constants)
                {
                    if (!InitialValueSet)
                    {
                        Accumulator = constant;
                    }
                    else
                    {
                        Accumulator /= constant;
                    }
                    InitialValueSet = true;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Channels with this class are available when all their children
    /// are and provide an arithmetic calculation on their children
    /// </summary>
    internal class ArithmeticCalculatedChannel : CalculatedChannel
    {
        /// <summary>
        /// Actual calculation
        /// </summary>
        private readonly Calculation _Calculation;
        /// <summary>
        /// True when any referenced channel has the measurement type "Bearing"; the result is then
        /// wrapped into one turn.
        /// </summary>
        private bool IsBearingChannel;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channelID">Channel identifier</param>
        /// <param name="channelName">Channel name</param>
        /// <param name="measurementType">Channel measurement type</param>
        /// <param name="calculation">Defined arithmetic calculation</param>
        public ArithmeticCalculatedChannel(string channelID, string channelName, string measurementType, Calculation calculation)
            : base(channelID, channelName, measurementType)
        {
            _Calculation = calculation;
            IsBearingChannel = false;
            bool allChildrenAvailable = true;
            // Subscribes once per entry in ChildChannels, so a channel referenced twice delivers
            // each event twice. Dispose removes the same number of handlers.
            foreach (IChannel chan in _Calculation.ChildChannels)
            {
                // Adding the first handler to a ChannelBase child makes that child hook up its own
                // data source.
                chan.IsAvailableChanged += new EventHandler(chan_IsAvailableChanged);
                chan.CurrentValueChanged += new EventHandler(chan_CurrentValueChanged);
                // Check for child avaliability
                if (!chan.IsAvailable)
                {
                    allChildrenAvailable = false;
                }
                //check for if it is a bearing channel.
                if (chan.MeasurementType == "Bearing")
                {
                    IsBearingChannel = true;
                }
            }

            // Do we have the values we need?
            if (allChildrenAvailable)
            {
                // Computes the first value straight away instead of waiting for a child to change.
                SetChannelAvailability(true);
                // Update statuses
                chan_CurrentValueChanged(this, EventArgs.Empty);
            }
            else
            {
                // Left unavailable until every child reports available through
                // chan_IsAvailableChanged.
                SetChannelAvailability(false);
            }
        }

        /// <summary>
        /// Indicates when an calculated channel can expire.
        /// It can expire only if it does not have any child channels with valid values.
        /// </summary>
        protected override bool CanExpire
        {
            // Lets the base timeout expire this channel only when no child is available. One live
            // child is enough to keep the last result.
            get
            {
                //if at least one child channel is valid then the calculated channel does not expire (especially for bearings)
                foreach (IChannel chan in _Calculation.ChildChannels)
                {
                    if (chan.IsAvailable)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// dispose.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    // ChildChannels is rebuilt here. Delegate equality compares target and method,
                    // so the new delegates match the ones added in the constructor.
                    foreach (IChannel chan in _Calculation.ChildChannels)
                    {
                        chan.CurrentValueChanged -= new EventHandler(chan_CurrentValueChanged);
                        chan.IsAvailableChanged -= new EventHandler(chan_IsAvailableChanged);
                    }
                }

                // Only called on the first dispose, because the base sets _IsDisposed.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// This method gets called when child channel current value changes.
        /// </summary>
        /// <param name="sender">The object that generated the event.</param>
        /// <param name="e">Event args</param>
        private void chan_CurrentValueChanged(object sender, EventArgs e)
        {
            // The whole calculation is recomputed on every child event, whichever child sent it.
            double Value = 0.0;
            if (_Calculation.Calculate(ref Value))
            {
                // Applies one correction in each direction, so results in [-360, 720) end up in
                // [0, 360). For example, -30 becomes 330 and 370 becomes 10.
                if (IsBearingChannel)
                {
                    //make bearing to be within [0,360]
                    if (Value < 0.0)
                    {
                        Value += 360.0;
                    }
                    if (Value >= 360.0)
                    {
                        Value -= 360.0;
                    }
                }
                SetCurrentValue(Value);
            }
            else
            {
                // A failed calculation keeps the previous stored value and only drops
                // availability.
                SetChannelAvailability(false);
            }
        }

        /// <summary>
        /// Invoked when the availability of a child channel changes.
        /// Recalculates the value and updates the channel availability.
        /// </summary>
        /// <param name="sender">Child channel whose valid property changed.</param>
        /// <param name="e">event args (unused)</param>
        private void chan_IsAvailableChanged(object sender, EventArgs e)
        {
            bool allChildrenAvailable = true;
            foreach (IChannel chan in _Calculation.ChildChannels)
            {
                if (!chan.IsAvailable)
                {
                    allChildrenAvailable = false;
                    // One unavailable child is enough to decide the result.
                    break;
                }
            }

            // Recalculates before setting availability, so the availability call sees the new
            // value. If the calculation fails, availability has already been set to false inside
            // it.
            chan_CurrentValueChanged(this, EventArgs.Empty);
            SetChannelAvailability(allChildrenAvailable);
        }
    }
}
