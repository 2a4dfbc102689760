/*
 * Makes a level's extraction points open one at a time, in a shuffled order that only the host
 * decides. Harmony prefixes on the game's extraction and round methods call into Plugin. When a
 * point starts, the truck-room point is disabled and its ceiling hole covered, and level
 * generation asks for one extra map extraction to replace it. Clicks, direct activations and
 * client RPCs are refused unless they target the current point. Plugin.LateUpdate builds the
 * ExtractionOrder once the round's point list is filled, advances it when the current point
 * completes, and locks the other idle points. The per-save choice is loaded when a game starts
 * from the menu, kept in the config, and published as a room property that clients read when
 * removing their own truck point.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace RandomExtractionOrder
{
    /// <summary>
    /// Holds a deduplicated, shuffled list and a cursor that only moves forward. Current becomes
    /// null once every point is done.
    /// </summary>
    internal sealed class ExtractionOrder<T> where T : class
    {
        private readonly List<T> points;
        private int index;

        internal ExtractionOrder(IEnumerable<T> generatedPoints, System.Random random)
        {
            points = new List<T>();
            var seen = new HashSet<T>();

            foreach (T point in generatedPoints)
            {
                // Nulls and repeats are dropped while first-seen order is kept. For example, [A,
                // null, B, A] becomes [A, B] before shuffling.
                if (point != null && seen.Add(point))
                    points.Add(point);
            }

            // Fisher-Yates shuffle: each slot from the last down to 1 swaps with a random slot
            // between 0 and itself, inclusive. With 3 points, i=2 draws from 0..2 and then i=1
            // draws from 0..1. An empty or one-item list is left as is.
            for (int i = points.Count - 1; i > 0; i--)
            {
                int otherIndex = random.Next(i + 1);
                T saved = points[i];
                points[i] = points[otherIndex];
                points[otherIndex] = saved;
            }
        }

        internal int Count => points.Count;
        internal int Position => index;
        /// <summary>
        /// Past the end, and for an empty list, this returns null, which callers treat as the order
        /// being finished.
        /// </summary>
        internal T Current => index < points.Count ? points[index] : null;
        internal IReadOnlyList<T> Points => points;

        /// <summary>
        /// The cursor moves by at most one step per call, and only when the current point meets the
        /// predicate. A later point completing out of turn does not move it.
        /// </summary>
        internal bool AdvanceIfCompleted(Predicate<T> completed)
        {
            T current = Current;
            if (current == null || !completed(current))
                return false;

            index++;
            return true;
        }
    }

    [BepInPlugin(Id, "Random Extraction Order", "0.5.6")]
    public sealed class Plugin : BaseUnityPlugin
    {
        internal const string Id = "galsalin.randomextractionorder";
        /// <summary>
        /// Room custom property key under which the host publishes the choice as a bool.
        /// </summary>
        private const string RoomChoice = "telvoza.randomextractions";
        internal static Plugin Instance;

        /// <summary>
        /// Used only on the host, in EnsureOrder. The resulting order is never sent to clients.
        /// </summary>
        private readonly System.Random random = new System.Random();
        private Harmony harmony;
        /// <summary>
        /// The RoundDirector that order, disabledForRound and nextAttempt belong to. When it
        /// changes, ControlsRound resets them.
        /// </summary>
        private RoundDirector round;
        private ExtractionOrder<ExtractionPoint> order;
        private bool disabledForRound;
        /// <summary>
        /// Unscaled time before which a newly selected point stays locked and cannot be activated.
        /// </summary>
        private float nextAttempt;
        private bool RandomOrderEnabled => modeForSave == 1;
        /// <summary>
        /// 1 means randomized and 0 means normal. publishedMode starts at -1 so the first publish
        /// always sends.
        /// </summary>
        private int modeForSave;
        private int publishedMode = -1;
        /// <summary>
        /// True when a choice was made without a save name. SavePendingChoice stores it once a
        /// level reveals the save name.
        /// </summary>
        private bool pendingSaveChoice;
        private ConfigEntry<bool> defaultEnabled;
        private Room publishedRoom;

        /// <summary>
        /// These refs read and write private game fields by name.
        /// </summary>
        private static readonly AccessTools.FieldRef<RoundDirector, List<GameObject>> PointList =
            AccessTools.FieldRefAccess<RoundDirector, List<GameObject>>("extractionPointList");
        private static readonly AccessTools.FieldRef<RoundDirector, bool> PointActive =
            AccessTools.FieldRefAccess<RoundDirector, bool>("extractionPointActive");
        private static readonly AccessTools.FieldRef<RoundDirector, bool> PointsFetched =
            AccessTools.FieldRefAccess<RoundDirector, bool>("extractionPointsFetched");
        private static readonly AccessTools.FieldRef<ExtractionPoint, ExtractionPoint.State> PointState =
            AccessTools.FieldRefAccess<ExtractionPoint, ExtractionPoint.State>("currentState");
        private static readonly AccessTools.FieldRef<ExtractionPoint, ExtractionPoint.State> PendingState =
            AccessTools.FieldRefAccess<ExtractionPoint, ExtractionPoint.State>("stateSetTo");

        private static readonly AccessTools.FieldRef<StatsManager, string> SaveName =
            AccessTools.FieldRefAccess<StatsManager, string>("saveFileCurrent");

        private void Awake()
        {
            Instance = this;
            defaultEnabled = Config.Bind("General", "Enabled", true,
                "Randomize extractions when there is no per-save choice.");
            // The config default applies until a per-save choice is loaded from the menu.
            modeForSave = defaultEnabled.Value ? 1 : 0;
            harmony = new Harmony(Id);

            try
            {
                harmony.PatchAll(typeof(Plugin).Assembly);
                Logger.LogInfo("Random Extraction Order 0.5.6 loaded.");
            }
            catch (Exception ex)
            {
                // After a failed patch, everything is unpatched and Instance is cleared. Every
                // prefix then falls through to its null path and lets native code run.
                harmony.UnpatchAll(Id);
                Instance = null;
                Logger.LogError($"Patches could not be installed; vanilla behavior retained. {ex}");
            }
        }

        private void OnDestroy()
        {
            harmony?.UnpatchAll(Id);
            if (Instance == this) Instance = null;
        }

        private static bool IsHostLevel()
        {
            return Instance && Instance.RandomOrderEnabled && RoundDirector.instance &&
                   LevelGenerator.Instance && RunManager.instance && SemiFunc.RunIsLevel() &&
                   SemiFunc.IsMasterClientOrSingleplayer();
        }

        public bool GetChoiceForSave(string saveFileName)
        {
            // Per-save choices are consulted only when the plugin with this id is loaded.
            // Otherwise the config default always wins.
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("telvoza.modcontrol"))
                return defaultEnabled.Value;
            if (string.IsNullOrEmpty(saveFileName))
            {
                // With no save name, an in-memory pending choice takes priority over the default.
                return pendingSaveChoice ? RandomOrderEnabled : defaultEnabled.Value;
            }
            const string section = "Save choices";
            // Bind creates the entry with -1 if it is absent, and -1 means nothing is stored for
            // that save. Only a stored 1 randomizes, so 0 or any other value gives normal
            // extractions.
            int value = Config.Bind(section, saveFileName, -1,
                "1 = randomized extractions, 0 = normal extractions.").Value;
            return value == -1 ? defaultEnabled.Value : value == 1;
        }

        internal void LoadForLobby(string saveFileName)
        {
            // Starting without a save name keeps a pending choice instead of overwriting it with
            // the default.
            if (pendingSaveChoice && string.IsNullOrEmpty(saveFileName)) return;
            modeForSave = GetChoiceForSave(saveFileName) ? 1 : 0;
            pendingSaveChoice = false;
            PublishRoomChoice();
        }

        public void SetCombinedChoice(bool enabled, string saveFileName)
        {
            modeForSave = enabled ? 1 : 0;
            PublishRoomChoice();
            // An empty save name leaves the choice pending, so it is kept in memory and written
            // later by SavePendingChoice.
            pendingSaveChoice = string.IsNullOrEmpty(saveFileName);
            if (pendingSaveChoice) return;
            const string section = "Save choices";
            Config.Bind(section, saveFileName, -1,
                "1 = randomized extractions, 0 = normal extractions.").Value = modeForSave;
            Config.Save();
        }

        private void SavePendingChoice()
        {
            // Runs every frame but acts only inside a level, where the current save name can be
            // read from StatsManager.
            if (!pendingSaveChoice || !StatsManager.instance || !SemiFunc.RunIsLevel()) return;
            string saveName = SaveName(StatsManager.instance);
            // With a real name, SetCombinedChoice stores the choice and clears the pending flag,
            // so this fires at most once.
            if (!string.IsNullOrEmpty(saveName))
                SetCombinedChoice(RandomOrderEnabled, saveName);
        }

        private void PublishRoomChoice()
        {
            var room = PhotonNetwork.CurrentRoom;
            // Clearing publishedRoom means that becoming master later, or entering a new room,
            // publishes again.
            if (room == null || !PhotonNetwork.IsMasterClient)
            {
                publishedRoom = null;
                return;
            }
            // This runs every LateUpdate, so a room that already holds the same mode is not sent
            // again.
            if (publishedRoom == room && publishedMode == modeForSave) return;
            var properties = new Hashtable { [RoomChoice] = RandomOrderEnabled };
            // The choice counts as published only when Photon accepts the call. A refused call is
            // retried next frame.
            if (room.SetCustomProperties(properties))
            {
                publishedRoom = room;
                publishedMode = modeForSave;
            }
        }

        /// <summary>
        /// Prefix on ExtractionPoint.Start: returning false skips native Start for the truck point.
        /// Outside a level, or for points not under a StartRoom, it returns true and native code
        /// runs.
        /// </summary>
        internal static bool RemoveTruckPoint(ExtractionPoint point)
        {
            if (!Instance || !RunManager.instance || !SemiFunc.RunIsLevel() ||
                !point.GetComponentInParent<StartRoom>()) return true;
            bool enabled;
            // The host and singleplayer use their own choice, while clients use the host's room
            // property. A missing or non-bool value counts as disabled.
            if (!PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient)
            {
                enabled = Instance.RandomOrderEnabled;
            }
            else
            {
                object roomValue = PhotonNetwork.CurrentRoom.CustomProperties[RoomChoice];
                enabled = roomValue is bool value && value;
            }
            if (!enabled) return true;

            CloseTruckCeiling(point);
            point.gameObject.SetActive(false);
            Instance?.Logger.LogInfo("Removed truck-room extraction point before native registration.");
            return false;
        }

        /// <summary>
        /// Picks the "Ceiling Hole" transform in the start room that is nearest horizontally, using
        /// squared x/z distance capped at 100, which is 10 units. A hole at dx 6 and dz 8 gives
        /// exactly 100 and is rejected.
        /// </summary>
        private static void CloseTruckCeiling(ExtractionPoint point)
        {
            StartRoom start = point.GetComponentInParent<StartRoom>();
            Transform nearestHole = null;
            float nearestHoleDistance = 100f;
            foreach (Transform candidate in start.GetComponentsInChildren<Transform>(true))
            {
                if (!candidate.name.StartsWith("Ceiling Hole", StringComparison.OrdinalIgnoreCase)) continue;
                Vector3 delta = candidate.position - point.transform.position;
                float distance = delta.x * delta.x + delta.z * delta.z;
                if (distance >= nearestHoleDistance) continue;
                nearestHole = candidate;
                nearestHoleDistance = distance;
            }

            if (!nearestHole)
            {
                Instance?.Logger.LogWarning("No ceiling-hole tile found near the removed truck extraction.");
                return;
            }

            Transform nearestCover = null;
            float nearestCoverDistance = float.MaxValue;
            // A solid tile is any name that starts with "Ceiling", is not exactly "Ceiling", and
            // does not contain "Hole". Siblings of the hole are tried first, nearest by full 3D
            // distance.
            foreach (Transform sibling in nearestHole.parent)
            {
                if (sibling.name.Equals("Ceiling", StringComparison.OrdinalIgnoreCase) ||
                    !sibling.name.StartsWith("Ceiling", StringComparison.OrdinalIgnoreCase) ||
                    sibling.name.IndexOf("Hole", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                float distance = Vector3.Distance(sibling.position, nearestHole.position);
                if (distance >= nearestCoverDistance) continue;
                nearestCover = sibling;
                nearestCoverDistance = distance;
            }

            if (!nearestCover)
            {
                // With no matching sibling, the whole start room is searched with the same name
                // rule.
                foreach (Transform candidate in start.GetComponentsInChildren<Transform>(true))
                {
                    if (candidate.name.Equals("Ceiling", StringComparison.OrdinalIgnoreCase) ||
                        !candidate.name.StartsWith("Ceiling", StringComparison.OrdinalIgnoreCase) ||
                        candidate.name.IndexOf("Hole", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                    float distance = Vector3.Distance(candidate.position, nearestHole.position);
                    if (distance >= nearestCoverDistance) continue;
                    nearestCover = candidate;
                    nearestCoverDistance = distance;
                }
            }

            if (!nearestCover)
            {
                Instance?.Logger.LogWarning($"No matching solid ceiling tile for {nearestHole.name}; leaving the ceiling as generated.");
                return;
            }

            // The clone of the solid tile takes the hole's position, rotation and parent. It is
            // set active because the search also finds inactive tiles.
            GameObject replacement = UnityEngine.Object.Instantiate(
                nearestCover.gameObject, nearestHole.position, nearestHole.rotation, nearestHole.parent);
            replacement.name = "RandomExtractionOrder ceiling cover";
            replacement.SetActive(true);
            nearestHole.gameObject.SetActive(false);
            Instance?.Logger.LogInfo($"Replaced truck extraction ceiling hole {nearestHole.name} with {nearestCover.name}.");
        }

        /// <summary>
        /// Called from the transpiled generator right after ExtractionAmount is loaded. For the
        /// host or singleplayer with randomizing on, it adds one to replace the removed truck
        /// point, so native 3 becomes 4.
        /// </summary>
        internal static int MapExtractionCount(int nativeCount)
        {
            if (!Instance || !Instance.RandomOrderEnabled || !RunManager.instance ||
                !SemiFunc.RunIsLevel() || !SemiFunc.IsMasterClientOrSingleplayer()) return nativeCount;
            Instance.Logger.LogInfo(
                $"Native room generation requested {nativeCount + 1} map extractions, including the truck-room replacement.");
            return nativeCount + 1;
        }

        /// <summary>
        /// A new RoundDirector means a new level, so the order, the disable flag and the cooldown
        /// are reset before use.
        /// </summary>
        private bool ControlsRound()
        {
            if (!IsHostLevel()) return false;
            if (round != RoundDirector.instance)
            {
                round = RoundDirector.instance;
                order = null;
                disabledForRound = false;
                nextAttempt = 0f;
            }
            return !disabledForRound;
        }

        private bool EnsureOrder()
        {
            if (order != null) return true;
            // Returns false every frame until the level is generated and the round's point list
            // has been fetched.
            if (!LevelGenerator.Instance.Generated || round == null || !PointsFetched(round)) return false;

            var generated = new List<ExtractionPoint>();
            foreach (GameObject listedPoint in PointList(round))
            {
                if (!listedPoint) continue;
                ExtractionPoint point = listedPoint.GetComponent<ExtractionPoint>();
                if (point) generated.Add(point);
            }
            // An empty list is treated as not ready yet, and the check repeats next frame.
            if (generated.Count == 0) return false;

            foreach (ExtractionPoint point in generated)
            {
                // If any point has already left Idle, the native flow has begun, so the round
                // stays native rather than shuffling around it.
                if (PointState(point) != ExtractionPoint.State.Idle)
                {
                    disabledForRound = true;
                    Logger.LogWarning("An extraction already started before initialization. Leaving this round to native behavior.");
                    return false;
                }
            }

            order = new ExtractionOrder<ExtractionPoint>(generated, random);
            Logger.LogInfo($"Shuffled {order.Count} generated points, including the first: {DescribeOrder()}");
            Logger.LogInfo($"Selected extraction 1/{order.Count}; find it and press its button. No route is revealed by selection.");
            return true;
        }

        private string DescribeOrder()
        {
            var descriptions = new List<string>();
            foreach (ExtractionPoint point in order.Points) descriptions.Add(Describe(point));
            return string.Join(" -> ", descriptions);
        }

        private static string Describe(ExtractionPoint point)
        {
            PhotonView view = point.GetComponent<PhotonView>();
            return $"{point.name} [view={(view ? view.ViewID : 0)}, position={point.transform.position}]";
        }

        /// <summary>
        /// Prefix on the automatic first activation when a player leaves the truck. While this
        /// round is controlled it always returns false, so the first point must be found and
        /// pressed.
        /// </summary>
        internal bool FirstTrigger()
        {
            if (!ControlsRound()) return true;

            // The native path only means "player has vacated the truck". We still gate
            // activation to the generated point selected for this host-only order.
            return false;
        }

        internal bool RemoteRequest(int viewId)
        {
            if (!ControlsRound()) return true;
            // The view must be the current point and pass the same state and cooldown checks as a
            // direct activation.
            if (!AllowDirectActivation(viewId)) return false;
            // AllowDirectActivation returns true without an order only when the round was just
            // disabled, so native handling proceeds.
            if (disabledForRound) return true;

            ExtractionPoint current = order.Current;
            // A request also needs a player grabbing the current point's button.
            return current.buttonGrabObject && current.buttonGrabObject.playerGrabbing.Count > 0;
        }

        internal bool AllowClick(ExtractionPoint point)
        {
            if (!ControlsRound()) return true;
            // Until the order exists, every click is blocked, unless the round was disabled, in
            // which case clicks go native.
            if (!EnsureOrder()) return disabledForRound;
            // A click passes only for the current point, while no point is active, the point is
            // Idle with no pending state, and the cooldown has passed.
            if (point != order.Current || PointActive(round) || PointState(point) != ExtractionPoint.State.Idle ||
                PendingState(point) != ExtractionPoint.State.None || Time.unscaledTime < nextAttempt) return false;
            return true;
        }

        internal bool AllowDirectActivation(int viewId)
        {
            if (!ControlsRound()) return true;
            // Same fallback as AllowClick: blocked while the order is not ready, native once the
            // round is disabled.
            if (!EnsureOrder()) return disabledForRound;

            ExtractionPoint current = order.Current;
            if (!current || PointActive(round) || PointState(current) != ExtractionPoint.State.Idle ||
                PendingState(current) != ExtractionPoint.State.None) return false;
            PhotonView view = current.GetComponent<PhotonView>();
            // The ids match by PhotonView, so activation of any other point is refused.
            return view && view.ViewID == viewId && Time.unscaledTime >= nextAttempt;
        }

        /// <summary>
        /// Every idle point except the current one is locked, and the current one also stays locked
        /// during its one-second cooldown. Points that are not idle are left alone.
        /// </summary>
        private void ApplyIdleLocks()
        {
            ExtractionPoint current = order.Current;
            foreach (ExtractionPoint point in order.Points)
            {
                if (point && PointState(point) == ExtractionPoint.State.Idle)
                    point.UpdateLock(point != current || Time.unscaledTime < nextAttempt);
            }
        }

        private void LateUpdate()
        {
            // These two run every frame whether or not this round is controlled.
            SavePendingChoice();
            PublishRoomChoice();
            try
            {
                if (!ControlsRound() || !EnsureOrder()) return;
                // While a point is active, nothing advances or gets relocked.
                if (PointActive(round)) return;

                ExtractionPoint current = order.Current;
                // `is null` catches only a real null, meaning the order is finished. A destroyed
                // Unity object passes it and then fails the check below, which throws to hand the
                // round back.
                if (current is null) return;
                if (!current) throw new InvalidOperationException("A generated extraction point was destroyed during the round.");

                // With 3 points and the first one Complete, the cursor moves to 1, logs "Completed
                // extraction 1/3", then announces "2/3".
                if (order.AdvanceIfCompleted(point => PointState(point) == ExtractionPoint.State.Complete))
                {
                    Logger.LogInfo($"Completed extraction {order.Position}/{order.Count}.");
                    current = order.Current;
                    if (current == null)
                    {
                        Logger.LogInfo("Random extraction order finished; native round completion continues.");
                        return;
                    }

                    // A one-second cooldown in unscaled time before the next point can be
                    // activated.
                    nextAttempt = Time.unscaledTime + 1f;
                    Logger.LogInfo($"Next extraction {order.Position + 1}/{order.Count} selected; find it and press its button: {Describe(current)}");
                }

                ApplyIdleLocks();
            }
            catch (Exception ex)
            {
                // After any error, control stops for this round, and all points are unlocked
                // unless one is active, leaving native behaviour in place.
                disabledForRound = true;
                Logger.LogError($"Order control disabled for this round after an error. {ex}");
                if (round && !PointActive(round)) round.ExtractionPointsUnlock();
            }
        }
    }

    [HarmonyPatch(typeof(ExtractionPoint), nameof(ExtractionPoint.ActivateTheFirstExtractionPointAutomaticallyWhenAPlayerLeaveTruck))]
    internal static class FirstExtractionPatch
    {
        private static bool Prefix() => Plugin.Instance?.FirstTrigger() ?? true;
    }

    [HarmonyPatch(typeof(ExtractionPoint), nameof(ExtractionPoint.OnClick))]
    internal static class ClickPatch
    {
        private static bool Prefix(ExtractionPoint __instance) => Plugin.Instance?.AllowClick(__instance) ?? true;
    }

    [HarmonyPatch(typeof(ExtractionPoint), "Start")]
    internal static class TruckPointPatch
    {
        private static bool Prefix(ExtractionPoint __instance) => Plugin.RemoveTruckPoint(__instance);
    }

    [HarmonyPatch(typeof(LevelGenerator), "TileGeneration", MethodType.Enumerator)]
    internal static class MapExtractionPatch
    {
        /// <summary>
        /// Patches the state machine of the TileGeneration coroutine. There must be exactly one
        /// load of ExtractionAmount; none or several throws, which fails PatchAll so Awake
        /// unpatches everything. The inserted call takes the loaded int off the stack and pushes
        /// the adjusted count.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(
            IEnumerable<CodeInstruction> instructions)
        {
            var countField = AccessTools.Field(typeof(LevelGenerator), "ExtractionAmount");
            var list = new List<CodeInstruction>(instructions);
            int loadIndex = list.FindIndex(instruction => instruction.opcode == OpCodes.Ldfld &&
                                                          Equals(instruction.operand, countField));
            if (loadIndex < 0 || list.FindIndex(loadIndex + 1, instruction => instruction.opcode == OpCodes.Ldfld &&
                                                                             Equals(instruction.operand, countField)) >= 0)
                throw new InvalidOperationException("Could not locate the native extraction room count.");

            list.Insert(loadIndex + 1, new CodeInstruction(
                OpCodes.Call,
                AccessTools.Method(typeof(Plugin), nameof(Plugin.MapExtractionCount))));
            return list;
        }
    }

    [HarmonyPatch(typeof(SemiFunc), nameof(SemiFunc.MenuActionSingleplayerGame))]
    internal static class SoloSaveChoicePatch
    {
        /// <summary>
        /// Starting a solo game, hosting, or matchmaking loads that save's choice before the game
        /// starts, and publishes it when this client is master.
        /// </summary>
        private static void Prefix(string saveFileName) => Plugin.Instance?.LoadForLobby(saveFileName);
    }

    [HarmonyPatch(typeof(SemiFunc), nameof(SemiFunc.MenuActionHostGame))]
    internal static class HostSaveChoicePatch
    {
        private static void Prefix(string saveFileName) => Plugin.Instance?.LoadForLobby(saveFileName);
    }

    [HarmonyPatch(typeof(SemiFunc), nameof(SemiFunc.MenuActionRandomMatchmaking))]
    internal static class MatchSaveChoicePatch
    {
        private static void Prefix(string saveFileName) => Plugin.Instance?.LoadForLobby(saveFileName);
    }

    // Defensive host validation for every native RPC/control path into the normal logic.
    [HarmonyPatch(typeof(RoundDirector), nameof(RoundDirector.RequestExtractionPointActivationRPC))]
    internal static class ClientRequestPatch
    {
        /// <summary>
        /// Photon RPC entry point for client activation requests, checked on the host through
        /// RemoteRequest.
        /// </summary>
        private static bool Prefix(int photonViewID) => Plugin.Instance?.RemoteRequest(photonViewID) ?? true;
    }

    [HarmonyPatch(typeof(RoundDirector), nameof(RoundDirector.ExtractionPointActivate))]
    internal static class DirectActivationPatch
    {
        /// <summary>
        /// Guards the game's direct activation call, which runs only for the current point.
        /// </summary>
        private static bool Prefix(int photonViewID) => Plugin.Instance?.AllowDirectActivation(photonViewID) ?? true;
    }
}
