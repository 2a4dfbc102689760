/*
 * Isolates the process-wide state each test touches. Console output is captured into a buffer read
 * through Log, and the config folder and BepInEx's plug-in list are reset for each test. Load
 * lists the plug-in under its id before adding it as a component. The helpers read private game
 * fields and count extraction points, and Dispose undoes the plug-in, room and console changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

// Harmony's patches and the game's statics are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RandomExtractionOrder.Tests
{
    /// <summary>
    /// Each test gets a new game scene and config folder, loads the plug-in as BepInEx would, and
    /// reads what was printed.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected const string RoomChoice = "telvoza.randomextractions";
        protected static readonly AccessTools.FieldRef<RoundDirector, bool> PointActive =
            AccessTools.FieldRefAccess<RoundDirector, bool>("extractionPointActive");
        protected static readonly AccessTools.FieldRef<RoundDirector, List<GameObject>> PointList =
            AccessTools.FieldRefAccess<RoundDirector, List<GameObject>>("extractionPointList");
        protected static readonly AccessTools.FieldRef<ExtractionPoint, ExtractionPoint.State> State =
            AccessTools.FieldRefAccess<ExtractionPoint, ExtractionPoint.State>("currentState");

        private readonly TextWriter screen = Console.Out;
        private readonly StringWriter printed = new StringWriter();
        private GameObject manager;

        protected PluginTest()
        {
            Console.SetOut(printed);
            // A fresh folder per test, so no config file from an earlier test changes the
            // plug-in's settings.
            Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
            // Clearing the list drops the control plug-in that an earlier test may have listed.
            Chainloader.PluginInfos.Clear();
            GameScene.Load();
        }

        protected static string ConfigFile => Path.Combine(Paths.ConfigPath, Plugin.Id + ".cfg");
        protected string Log => printed.ToString();

        protected Plugin Load()
        {
            // The entry is in place before the component is added, as when BepInEx loads a
            // plug-in.
            Chainloader.PluginInfos[Plugin.Id] = new PluginInfo();
            manager = new GameObject("BepInEx_Manager");
            return manager.AddComponent<Plugin>();
        }

        // The control plug-in, which makes per-save choices count.
        protected static void ListControlPlugIn() => Chainloader.PluginInfos["telvoza.modcontrol"] = new PluginInfo();

        protected void Unload() => UnityEngine.Object.Destroy(manager);

        protected static void Frames(int count)
        {
            // Each frame advances 0.1 seconds, so Frames(11) covers 1.1 seconds.
            for (int i = 0; i < count; i++) Engine.Frame(0.1f);
        }

        /// <summary>
        /// This client joins a host's room, which holds the host's choice where one is given, and
        /// loads the level.
        /// </summary>
        protected static void PlayAsClient(bool? hostChoice)
        {
            PhotonNetwork.CurrentRoom = new Room();
            PhotonNetwork.IsMasterClient = false;
            if (hostChoice.HasValue) PhotonNetwork.CurrentRoom.CustomProperties[RoomChoice] = hostChoice.Value;
            RunManager.instance.ChangeLevel();
            Frames(2);
        }

        protected static ExtractionPoint Truck =>
            LevelGenerator.Instance.GetComponentInChildren<StartRoom>().GetComponentInChildren<ExtractionPoint>(true);

        protected static int MapRooms =>
            LevelGenerator.Instance.GetComponentsInChildren<ExtractionPoint>(true).Count(point => !point.GetComponentInParent<StartRoom>());

        public void Dispose()
        {
            Unload();
            // Cleared so that a room joined in one test does not carry into the next.
            PhotonNetwork.CurrentRoom = null;
            Console.SetOut(screen);
            // Deletes the temporary config folder with everything in it.
            Directory.Delete(Paths.ConfigPath, true);
        }
    }
}
