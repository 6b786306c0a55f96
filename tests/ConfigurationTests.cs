/*
 * Checks the shared channel manager reached through the static Helpers using: the cloned client
 * channel list and its groups, the filtered snapshot, a standalone UserChannels container, setting
 * a user channel's value, the bearing and variation modes, and that a disposed MagVarChannelFacade
 * can be collected. The mode facts call SetChannelConfig on that shared manager and leave it in
 * the last mode they set, so they can shape what other facts see.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Torrimex.Obdatra.ChannelManager.Channel;
using Torrimex.Obdatra.ClientChannels;
using Xunit;
using static Torrimex.Obdatra.ChannelManager.Tests.Helpers;

namespace Torrimex.Obdatra.ChannelManager.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ClientChannelsCopyEveryUserChannel()
        {
            List<IClientChannel> channels = Manager.GetClonedClientChannels().ToList();

            Assert.Equal(193 + 131, channels.Count); // a facade of every system channel, and every composite user channel
            Assert.All(channels, channel => Assert.NotEqual(string.Empty, channel.Group));
            // Single also fails the fact if the ID appears more than once.
            IClientChannel depth = channels.Single(channel => channel.ChannelID == "Depth+Transducer");
            Assert.Equal("DBT", depth.DisplayTitle);
            Assert.Equal(Text("Depth+Transducer"), depth.TextValue);
            Assert.False(depth.HasMultyInstances);
            IClientChannel engineSpeed = channels.Single(channel => channel.ChannelID == "Engine.Speed2");
            Assert.True(engineSpeed.HasMultyInstances);
            // The trailing 2 of the ID is expected as the instance ID itself, not shifted by one.
            Assert.Equal(2, engineSpeed.InstanceID);
        }

        [Fact]
        public void GroupOfAUserChannelIsThatOfItsSystemSource()
        {
            // ToDictionary throws on a repeated ChannelID, so duplicate IDs fail this fact too.
            Dictionary<string, string> groups = Manager.GetClonedClientChannels().ToDictionary(channel => channel.ChannelID, channel => channel.Group);

            Assert.Equal("Depth", groups["Depth+Keel"]);
            Assert.Equal("Mag", groups["Mag.Variation"]);
            Assert.Equal("Vessel", groups["Vessel.Heading.Compass"]);
            Assert.Equal("Engine", groups["Engine.Speed3"]);
        }

        [Fact]
        public void SnapshotListsMatchingChannelsSorted()
        {
            // Keeps the "System: " lines and takes the second space-separated word as the ID, so
            // the expected array also fixes the order, sorted by ID.
            string[] systemChannels = Manager.GetSnapshot(new Regex("Depth")).Split('\n')
                .Where(line => line.StartsWith("System: ")).Select(line => line.Split(' ')[1]).ToArray();

            Assert.Equal(new[] { "Depth+Keel", "Depth+Transducer-NMEA0183", "Depth+Transducer-NMEA2000", "Depth+Transducer-Sounder", "Depth+Water" }, systemChannels);
        }

        [Fact]
        public void ChannelContainerReportsAddedAndRemovedChannels()
        {
            UserChannels channels = new UserChannels();
            List<ListChangedType> changes = new List<ListChangedType>();
            channels.ListChanged += (sender, e) => changes.Add(e.ListChangedType);
            ConstantChannel first = new ConstantChannel("Test.First", "First", "Scalar");

            channels.Add(first);
            channels.Remove(first);
            channels.Add(new ConstantChannel("Test.Second", "Second", "Scalar"));

            Assert.Equal(new[] { ListChangedType.ItemAdded, ListChangedType.ItemDeleted, ListChangedType.ItemAdded }, changes);
            // After removal, looking up "First" gives null rather than throwing.
            Assert.Null(channels["First"]);
            for (int i = 0; i < 20; i++)
            {
                channels.Add(new ConstantChannel("Test." + i, "Test " + i, "Scalar"));
            }
            // With 21 channels held, reading through the IList indexer must give the same order as
            // enumeration.
            Assert.Equal(Enumerable.Range(0, channels.Count).Select(i => ((IList)channels)[i]), channels.Cast<object>());
        }

        [Fact]
        public void ValueSetThroughAUserChannelKeepsItAvailable()
        {
            IUserChannel hdop = Manager.GetUserChannelByID("Nav.GPS.HDOP");
            // Sets the value directly on the user channel rather than through a system source.
            hdop.CurrentValue = 1.2;

            Assert.True(hdop.IsAvailable);
            Assert.Equal(1.2, hdop.CurrentValue);
        }

        [Fact]
        public void BearingModeSelectsTheTrueOrMagneticSource()
        {
            Manager.HandleCalculatedChannelUpdate("Nav.Dest.Bearing+True", 100.0);

            Manager.SetChannelConfig(Command.UserChannels_Magnetic);
            Assert.Equal("Nav.Dest.Bearing+Mag", Manager.GetFacadeChannel("Nav.Dest.Bearing").ChannelID);
            Assert.Equal("Nav.Dest.WP.Bearing+Mag", Manager.GetFacadeChannel("Nav.Dest.WP.Bearing").ChannelID); // no source online
            // 96.5 is 100.0 less 3.5, the manual variation asserted in the next fact.
            Assert.Equal(96.5, Value("Nav.Dest.Bearing"));

            Manager.SetChannelConfig(Command.UserChannels_True);
            Assert.Equal("Nav.Dest.Bearing+True", Manager.GetFacadeChannel("Nav.Dest.Bearing").ChannelID);
            Assert.Equal(100.0, Value("Nav.Dest.Bearing"));
        }

        [Fact]
        public void VariationSourceSelectsTheAutomaticOrManualVariation()
        {
            Manager.SetChannelConfig(Command.UserChannels_VariationSourceAutomatic);
            Assert.Equal("Mag.Variation+Automatic", Manager.GetFacadeChannel("Mag.Variation").ChannelID);

            Manager.SetChannelConfig(Command.UserChannels_VariationSourceManual);
            Assert.Equal("Mag.Variation+Manual", Manager.GetFacadeChannel("Mag.Variation").ChannelID);
            Assert.Equal(3.5, Value("Mag.Variation"));
        }

        [Fact]
        public void DisposedMagneticVariationIsReleased()
        {
            // Two collections with finalizers run between them let anything freed by a finalizer
            // go as well; the fact fails if something still holds the facade after Dispose.
            WeakReference facade = NewDisposedMagneticVariation();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.False(facade.IsAlive);
        }

        /// <summary>
        /// Not inlined, so no local in the calling frame keeps the facade reachable when it is
        /// collected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference NewDisposedMagneticVariation()
        {
            MagVarChannelFacade facade = new MagVarChannelFacade(new IChannel[] { new ConstantChannel("Test.Variation", "Variation", "Bearing") }, null);
            facade.Dispose();
            return new WeakReference(facade);
        }
    }
}
