/*
 * Drives the channel manager singleton through its event paths and checks what reaches a
 * subscriber of the event mediator. Each test subscribes an Observer or reads channel texts, then
 * changes a bus variable or an application value. It asserts on the ChannelChangedEventArgs that
 * were published or on the resulting text. The Observer records every published change under a
 * lock. Tests unsubscribe it in a finally block, so a failing assertion does not leave it attached
 * to the shared mediator for later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorInterface;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.SimNetInterface;
using Xunit;
using static Torrimex.Obdatra.ChannelManager.Tests.Helpers;

namespace Torrimex.Obdatra.ChannelManager.Tests
{
    public class EventTests
    {
        [Fact]
        public void ObservedUserChannelPublishesItsChanges()
        {
            Observer observer = new Observer();
            EventMediatorFacade.Subscribe(observer);
            Guid guid = Guid.NewGuid();
            try
            {
                // Attaching an observer by channel ID and Guid is what makes the channel publish;
                // it returns true for a known channel.
                Assert.True(Manager.AttachChannelObserver("Wind.True.Angle", guid));
                SetSimVar(SimNetVariables.varTruWindAng, 30);
                ChannelChangedEventArgs changed = observer.Last("Wind.True.Angle");
                Assert.Equal(30.0, changed.CurrentValue);
                // The text holds the number and its unit on separate lines.
                Assert.Equal("30\n°", changed.TextValue);
                Assert.True(changed.IsAvailable);

                // Clearing validity alone publishes a new event whose IsAvailable is false.
                SimNetVariables.varTruWindAng.Valid = false;
                Assert.False(observer.Last("Wind.True.Angle").IsAvailable);

                Assert.True(Manager.DetachChannelObserver("Wind.True.Angle", guid));
                // Events are counted before the change; after detaching, setting 40 must add none
                // for this channel.
                int count = observer.Count("Wind.True.Angle");
                SetSimVar(SimNetVariables.varTruWindAng, 40);
                Assert.Equal(count, observer.Count("Wind.True.Angle"));
                // An unknown channel ID yields false rather than an exception.
                Assert.False(Manager.AttachChannelObserver("No.Such.Channel", guid));
            }
            finally
            {
                EventMediatorFacade.Unsubscribe(observer);
            }
        }

        [Fact]
        public void RemovingAHandlerThatWasNeverAddedKeepsTheChannelPublishing()
        {
            Observer observer = new Observer();
            EventMediatorFacade.Subscribe(observer);
            Guid guid = Guid.NewGuid();
            IChannel channel = Manager.GetUserChannelByID("Vessel.Altitude");
            // Kept in a variable so that the later removal refers to the very delegate that was
            // added.
            EventHandler added = (sender, e) => { };
            try
            {
                Manager.AttachChannelObserver("Vessel.Altitude", guid);
                channel.CurrentValueChanged += added;
                // A new lambda is a different delegate from any added one, so this removal matches
                // nothing.
                channel.CurrentValueChanged -= (sender, e) => { };
                channel.CurrentValueChanged -= added; // the channel container still listens
                SetSimVar(SimNetVariables.varAltitude, 12);
                // The observer still gets 12, so neither removal took away the channel's own
                // subscription that drives publishing.
                Assert.Equal(12.0, observer.Last("Vessel.Altitude").CurrentValue);
            }
            finally
            {
                Manager.DetachChannelObserver("Vessel.Altitude", guid);
                EventMediatorFacade.Unsubscribe(observer);
            }
        }

        [Fact]
        public void HeadingEventSetsTheBearingMarks()
        {
            // Publishing a heading event leaves the value 100 alone and only switches the bearing
            // mark after the degree sign: M for magnetic, T for true.
            Manager.HandleCalculatedChannelUpdate("Nav.Dest.Bearing+True", 100.0);

            EventMediatorFacade.Publish(new HeadingChangedEventArgs(Angle.Degrees(90), BearingMode.Magnetic, false));
            Assert.Equal("100\n°M", Text("Nav.Dest.Bearing+True"));

            EventMediatorFacade.Publish(new HeadingChangedEventArgs(Angle.Degrees(90), BearingMode.True, false));
            Assert.Equal("100\n°T", Text("Nav.Dest.Bearing+True"));
        }

        [Fact]
        public void AppCalculatedChannelsTakeTheApplicationsValues()
        {
            // The text drops everything up to and including ": ", so "23: Geneva" shows as
            // "Geneva".
            Manager.HandleCalculatedChannelUpdate("Nav.Waypoint.Next.Name", "23: Geneva");
            Assert.Equal("Geneva", Text("Nav.Waypoint.Next.Name"));
            Manager.HandleCalculatedChannelUpdate("Nav.Waypoint.Next.Name", "24: Lyon");
            Assert.Equal("Lyon", Text("Nav.Waypoint.Next.Name"));
            Manager.HandleCalculatedChannelUpdate("Position.TDs", new TDPair(1234.5, 5678.9));
            // A TDPair shows as its two numbers on separate lines.
            Assert.Equal("1234.5\n5678.9", Text("Position.TDs"));

            // Unregistering the application's data sources leaves these channels unavailable.
            Manager.UnregisterCalculatedChannelDataSources();
            Assert.False(Manager.GetUserChannelByID("Nav.Waypoint.Next.Name").IsAvailable);
            Assert.False(Manager.GetUserChannelByID("Position.TDs").IsAvailable);
        }

        [Fact]
        public void OnlyAppCalculatedChannelsTakeApplicationValues()
        {
            // Only channels fed by the application accept values: a channel calculated from other
            // channels and an unknown ID both throw.
            Assert.Throws<ChannelManagerException>(() => Manager.HandleCalculatedChannelUpdate("Depth+Keel", 1.0));
            Assert.Throws<ChannelManagerException>(() => Manager.HandleCalculatedChannelUpdate("No.Such.Channel", 1.0));
        }

        [Fact]
        public void MediatorPassesTheEventOrItsProperties()
        {
            Observer observer = new Observer();
            EventMediatorFacade.Subscribe(observer);
            ChannelChangedEventArgs published = new ChannelChangedEventArgs("Test.Channel", 1.0, "1", true);

            EventMediatorFacade.Publish(published);
            // The second publish comes after unsubscribing, so neither handler records it; Single
            // below proves the property handler ran once.
            EventMediatorFacade.Unsubscribe(observer);
            EventMediatorFacade.Publish(published);

            Assert.Same(published, observer.Last("Test.Channel"));
            // The second handler receives the event's properties bound to its parameters instead
            // of the event object.
            Assert.Equal(new object[] { "Test.Channel", true }, observer.Properties.Single());
        }

        private class Observer
        {
            /// <summary>
            /// Written from the mediator's delivery and read from the test thread, so every access
            /// takes the lock on this list.
            /// </summary>
            private readonly List<ChannelChangedEventArgs> _Events = new List<ChannelChangedEventArgs>();

            internal readonly List<object[]> Properties = new List<object[]>();

            internal ChannelChangedEventArgs Last(string channelID)
            {
                lock (_Events)
                {
                    // Last throws when no event for the channel was recorded, which fails the test
                    // at that point.
                    return _Events.Last(changed => changed.ChannelID == channelID);
                }
            }

            internal int Count(string channelID)
            {
                lock (_Events)
                {
                    return _Events.Count(changed => changed.ChannelID == channelID);
                }
            }

            [EventHandler(typeof(ChannelChangedEventArgs))]
            private void OnChannelChanged(ChannelChangedEventArgs changed)
            {
                lock (_Events)
                {
                    _Events.Add(changed);
                }
            }

            [EventHandler(typeof(ChannelChangedEventArgs))]
            private void OnChannelChangedProperties(string channelID, bool isAvailable)
            {
                // Filters to the channel of the mediator test so changes published by other tests
                // are not recorded.
                if (channelID == "Test.Channel")
                {
                    Properties.Add(new object[] { channelID, isAvailable });
                }
            }
        }
    }
}
