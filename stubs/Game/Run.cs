/*
 * Stand-in for the game's run (plain, global namespace): the run, stats and network helpers that
 * the plug-in reads, and the menu's three ways to start a game on a save. Starting puts this client
 * in a room of its own, or in none for a solo game, and loads the run's first level.
 */
using System;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
    // The level being played; null while the run is in the menu.
    private GameObject level;

    private void Awake() => instance = this;

    internal bool InLevel => level;

    /// <summary>
    /// The last level goes and a new one comes, which generates itself on its first frame.
    /// </summary>
    public void ChangeLevel()
    {
        if (level) Destroy(level);
        level = new GameObject("Level", typeof(LevelGenerator), typeof(RoundDirector));
        level.transform.SetParent(transform);
    }
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    private string saveFileCurrent;

    private void Awake() => instance = this;

    /// <summary>
    /// A start without a save name makes a new save, named by the time it was made.
    /// </summary>
    internal void LoadSave(string saveFileName) =>
        saveFileCurrent = string.IsNullOrEmpty(saveFileName) ? $"SAVE {DateTime.Now:yyyy-MM-dd HH.mm.ss}" : saveFileName;
}

public static class SemiFunc
{
    public static bool RunIsLevel() => RunManager.instance && RunManager.instance.InLevel;
    public static bool IsMasterClientOrSingleplayer() => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;

    public static void MenuActionSingleplayerGame(string saveFileName) => StartGame(saveFileName, false);
    public static void MenuActionHostGame(string saveFileName) => StartGame(saveFileName, true);
    // No other player is here to match with, so matchmaking opens a room of its own, as hosting does.
    public static void MenuActionRandomMatchmaking(string saveFileName) => StartGame(saveFileName, true);

    private static void StartGame(string saveFileName, bool inRoom)
    {
        PhotonNetwork.CurrentRoom = inRoom ? new Room() : null;
        PhotonNetwork.IsMasterClient = inRoom;
        StatsManager.instance.LoadSave(saveFileName);
        RunManager.instance.ChangeLevel();
    }
}
