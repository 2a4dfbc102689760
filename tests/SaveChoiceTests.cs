/*
 * Checks how the plug-in decides whether to randomize each save. Without the control plug-in the
 * config's Enabled setting decides. With it, the save's entry under [Save choices] decides: only 1
 * turns randomizing on, and a save with no entry gives true. SetCombinedChoice writes each choice
 * to the config, but waits when no save name is known yet. The choice is also published in the
 * room's custom properties while this client is master.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using Xunit;

namespace RandomExtractionOrder.Tests
{
    public class SaveChoiceTests : PluginTest
    {
        [Fact]
        public void WithoutTheControlPlugInTheConfigDefaultDecides()
        {
            // Enabled = false wins over the stored A = 1 because the control plug-in is not
            // listed.
            File.WriteAllText(ConfigFile, "[General]\nEnabled = false\n\n[Save choices]\nA = 1\n");
            Load();

            SemiFunc.MenuActionSingleplayerGame("A");
            Frames(2);
            Assert.Equal(3, MapRooms);
            Assert.True(Truck.gameObject.activeSelf);
        }

        [Fact]
        public void TheControlPlugInsChoiceIsStoredAndPlayedPerSave()
        {
            Plugin plugin = Load();
            // Listed after Load, yet the choices below still count, so the plug-in looks for the
            // control plug-in after it has loaded.
            ListControlPlugIn();

            plugin.SetCombinedChoice(false, "A");
            Assert.Contains("A = 0", File.ReadAllText(ConfigFile));
            foreach (Action<string> start in new Action<string>[]
                     { SemiFunc.MenuActionSingleplayerGame, SemiFunc.MenuActionHostGame, SemiFunc.MenuActionRandomMatchmaking })
            {
                start("A");
                Frames(2);
                Assert.Equal(3, MapRooms);
            }
            // Save B has no entry, so it randomizes and the host gets four map points.
            SemiFunc.MenuActionSingleplayerGame("B");
            Frames(2);
            Assert.Equal(4, MapRooms);

            Unload();
            // A new plug-in instance reads A = 0 back from the config file.
            Assert.False(Load().GetChoiceForSave("A"));
        }

        [Fact]
        public void AChoiceWithoutASaveNameIsStoredOnceALevelShowsTheSave()
        {
            Plugin plugin = Load();
            ListControlPlugIn();

            plugin.SetCombinedChoice(true, "");
            SemiFunc.MenuActionSingleplayerGame("");
            // There is no save name yet, so nothing is written until the level has started.
            Assert.False(File.Exists(ConfigFile));
            Frames(1);
            // The save the level created, read from StatsManager's private field.
            string save = AccessTools.FieldRefAccess<StatsManager, string>("saveFileCurrent")(StatsManager.instance);
            Assert.Contains($"{save} = 1", File.ReadAllText(ConfigFile));
        }

        [Fact]
        public void OnlyAStoredOneRandomizesAndOnlyWithTheControlPlugIn()
        {
            File.WriteAllText(ConfigFile, "[Save choices]\nOne = 1\nZero = 0\nTwo = 2\n");
            Plugin plugin = Load();
            // The stored 0 for Zero is ignored while the control plug-in is not listed.
            Assert.True(plugin.GetChoiceForSave("Zero"));

            ListControlPlugIn();
            // Two is stored but only 1 turns randomizing on; None has no entry and gives true.
            Assert.Equal(new[] { true, false, false, true }, new[] { "One", "Zero", "Two", "None" }.Select(plugin.GetChoiceForSave));
        }

        [Fact]
        public void TheMasterPublishesTheChoiceToItsRoom()
        {
            Plugin plugin = Load();
            SemiFunc.MenuActionHostGame("A");
            Room room = PhotonNetwork.CurrentRoom;
            // Nothing is published until the plug-in's next frame.
            Assert.Null(room.CustomProperties[RoomChoice]);
            Frames(1);
            Assert.Equal(true, room.CustomProperties[RoomChoice]);
            plugin.SetCombinedChoice(false, "A");
            // A new choice is published at once, without waiting for a frame.
            Assert.Equal(false, room.CustomProperties[RoomChoice]);

            // A client that is not master publishes nothing, until it becomes master.
            PlayAsClient(null);
            room = PhotonNetwork.CurrentRoom;
            Assert.Null(room.CustomProperties[RoomChoice]);
            PhotonNetwork.IsMasterClient = true;
            Frames(1);
            Assert.Equal(false, room.CustomProperties[RoomChoice]);
        }
    }
}
