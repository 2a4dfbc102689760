/*
 * Stand-in for what the game's scenes hold (plain, global namespace), built in code so that the
 * example and the tests share it: the run, stats and menu managers, the main menu page with its
 * Discord button, and the lobby page with its start button. A new load replaces what the last one
 * built, as loading a scene does.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class GameScene
{
    private static GameObject root;

    public static void Load()
    {
        if (root) Object.Destroy(root);
        root = new GameObject("Game", typeof(RunManager), typeof(StatsManager), typeof(MenuManager));

        GameObject main = Page(MenuPageIndex.Main, typeof(MenuPageMain));
        GameObject discord = Child("Discord Button", main);
        Child("Image", Child("Animation", discord)).AddComponent<Image>().sprite = new Sprite();
        main.GetComponent<MenuPageMain>().discordButton = discord;

        GameObject lobby = Page(MenuPageIndex.Lobby, typeof(MenuPageLobby));
        GameObject startButton = Child("Start Button", lobby);
        TextMeshProUGUI text = Child("Text", startButton).AddComponent<TextMeshProUGUI>();
        text.text = "START GAME";
        text.font = new TMP_FontAsset();
        text.fontSharedMaterial = new Material(new Shader("TextMeshPro/Distance Field", "_FaceColor", "_GlowColor"));
        text.fontStyle = FontStyles.Bold;
        lobby.GetComponent<MenuPageLobby>().startButton = startButton;
    }

    private static GameObject Page(MenuPageIndex index, System.Type kind)
    {
        GameObject page = Child(index.ToString(), root);
        page.SetActive(false);
        page.AddComponent<MenuPage>();
        page.AddComponent(kind);
        MenuManager menu = root.GetComponent<MenuManager>();
        menu.menuPages ??= new List<MenuManager.MenuPageEntry>();
        menu.menuPages.Add(new MenuManager.MenuPageEntry { menuPageIndex = index, menuPage = page });
        return page;
    }

    private static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform);
        return child;
    }
}
