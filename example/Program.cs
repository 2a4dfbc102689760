/*
 * The program's start. It does the host's part, the part that BepInEx, the game and the engine
 * play around the plug-in: it loads the plug-in, opens the lobby and clicks the feedback button,
 * starts a solo game on a save and plays the level's round through. What it prints is the
 * plug-in's log and what the stand-ins print.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using RandomExtractionOrder;
using UnityEngine;
using UnityEngine.UI;

var transcript = new Transcript(Console.Out);
Console.SetOut(transcript);

// BepInEx lists the plug-in, then adds it to its manager object, which wakes it.
Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
GameScene.Load();
Chainloader.PluginInfos[typeof(Plugin).GetCustomAttribute<BepInPlugin>().GUID] = new PluginInfo();
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

MenuManager.instance.PageOpen(MenuPageIndex.Lobby).GetComponentInChildren<Button>().onClick.Invoke();

SemiFunc.MenuActionSingleplayerGame("Example save");
// The first frame generates the level; on the second its points start.
Engine.Frame(0.25f);
Engine.Frame(0.25f);
ExtractionPoint[] points = LevelGenerator.Instance.GetComponentsInChildren<ExtractionPoint>();
points[0].ActivateTheFirstExtractionPointAutomaticallyWhenAPlayerLeaveTruck();

// Each frame the player presses every point's button and delivers the active point's haul.
for (int frame = 0; frame < 400 && !transcript.ToString().Contains("Random extraction order finished"); frame++)
{
    foreach (ExtractionPoint point in points)
    {
        point.OnClick();
        point.Complete();
    }
    Engine.Frame(0.25f);
}

/// <summary>
/// Prints each line and keeps it, so that the round can end when the plug-in logs the end.
/// </summary>
sealed class Transcript(TextWriter screen) : StringWriter
{
    public override void WriteLine(string value)
    {
        screen.WriteLine(value);
        base.WriteLine(value);
    }
}
