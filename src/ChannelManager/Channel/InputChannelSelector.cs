using System.Collections.Generic;
using System.Threading;
using System.Timers;
using Torrimex.Obdatra.ChannelManager.ChannelConfig;

namespace Torrimex.Obdatra.ChannelManager.Channel
{
    /// <summary>
    /// Presents the first available channel from an ordered list of input channels. The choice is
    /// made at construction and then re-checked every second by a timer.
    /// </summary>
    public class InputChannelSelector : ChannelBase
    {
        #region private members
        // channel selector timer.
        System.Timers.Timer _ChannelSelectorTimer;
        // list of all valid input channels.
        List<IChannel> _InputChannels;

        //timer for selecting input channels.
        private void StartChannelSelectorTimer()
        {
            // At most one timer is ever created, so a second call while it runs does nothing.
            if (_ChannelSelectorTimer == null)
            {
                _ChannelSelectorTimer = new System.Timers.Timer();
                _ChannelSelectorTimer.Interval = 1000;
                _ChannelSelectorTimer.Elapsed += new ElapsedEventHandler(_ChannelSelectorTimer_Elapsed);
                _ChannelSelectorTimer.Start();
            }
        }
        // time = 1000ms.
        private void _ChannelSelectorTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // This locks the same timer object that StopChannelSelectorTimer locks, so a tick and
            // a stop never run at the same time.
            System.Timers.Timer timer = (System.Timers.Timer)sender;
            lock (timer)
            {
                // stopped and disposed while this tick waited
                if (_ChannelSelectorTimer == null)
                {
                    return;
                }
                object value;
                bool state;
                // The timer is stopped while the work runs, so no further ticks are raised even if
                // a pass takes longer than the interval.
                timer.Stop();
                //find the current valid variable
                FindCurrentChannelValue(out value, out state);
                // trigger state change event, handle the event in ChannelFacade.
                OnStateVariableChanged(value, state);
                timer.Start();
            }
        }
        /// <summary>
        /// dispose second timer.
        /// </summary>
        private void StopChannelSelectorTimer()
        {
            if (_ChannelSelectorTimer == null)
            {
                return;
            }
            // Setting the field to null inside this lock is what lets a tick that was waiting on
            // the lock see null and return.
            lock (_ChannelSelectorTimer)
            {
                // Removing with a new delegate instance works because delegates compare equal by
                // target and method.
                _ChannelSelectorTimer.Elapsed -= new ElapsedEventHandler (_ChannelSelectorTimer_Elapsed);
                _ChannelSelectorTimer.Stop();
                _ChannelSelectorTimer.Dispose();
                _ChannelSelectorTimer = null;
            }
        }
        private object _Lock = new object();
        #endregion

        // It gets consturcted only from ChannelFacade
        internal InputChannelSelector(string channelID, string channelName, string measurementType, string stateVariableName, params UDPInputChannel[] inputChannels)
            :base (channelID, channelName, measurementType)
        {
            _InputChannels = new List<IChannel>();
            for (int i = 0; i < inputChannels.Length; i++)
            {
                // all the input channels here must be UDP channels.
                // they are processed in the order given.
                _InputChannels.Add(inputChannels[i]);
            }
            // The initial value and availability are set before the timer starts, so listeners do
            // not wait a full second for the first reading.
            object value;
            bool state;
            FindCurrentChannelValue(out value, out state);
            SetChannelAvailability(state);
            SetCurrentValue(value);
            StartChannelSelectorTimer();
        }

        /// <summary>
        /// Function to find the current component channel, in the inputdatachannels order.
        /// </summary>
        /// <param name="value">value of the valid channel</param>
        /// <param name="state">valid state of the stateVariableName</param>
        private void FindCurrentChannelValue(out object value, out bool state)
        {
            value = null;
            state = false;
            if (_InputChannels == null || _InputChannels.Count == 0)
            {
                return;
            }
            // Earlier channels take priority: a later channel is used only while every channel
            // before it is unavailable. If none is available, the value is null and the state
            // false.
            for (int currentIndex = 0; currentIndex < _InputChannels.Count; currentIndex++)
            {
                IChannel currentChannel = _InputChannels[currentIndex];
                if (currentChannel.IsAvailable)
                {
                    state = true;
                    value = currentChannel.CurrentValue;
                    return;
                }
            }
        }


        /// <summary>
        /// Applies the value and availability of the currently selected input channel.
        /// </summary>
        /// <param name="value">Value of the selected channel.</param>
        /// <param name="state">Whether an available channel was found.</param>
        private void OnStateVariableChanged(object value, bool state)
        {
            if (state)
            {
                SetChannelAvailability(state);
                SetCurrentValue(value);
            }
            else
            {
                // With no available channel the value is cleared to null rather than keeping the
                // last reading.
                SetChannelAvailability(false);
                SetCurrentValue(null);
            }
        }

        // all the input channels in the _InputChannels are already hooked up 
        protected override void OnHookUpDataSourceEvents()
        {
            // nothing to do here.
        }

        // all the input channels in the _InputChannels are already UnHooked. 
        protected override void OnUnHookDataSourceEvents()
        {
           // nothing to do here.
        }

        /// <summary>
        /// Dispose method to clean up bits.
        /// </summary>
        /// <param name="disposing">disposeing or not</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is stopped before the list is cleared. FindCurrentChannelValue also
                // returns early on a null list.
                StopChannelSelectorTimer();
                _InputChannels.Clear();
                _InputChannels = null;
                _Lock = null;
            }

            // Let base class do any other work
            base.Dispose(disposing);
        }
    }
}
