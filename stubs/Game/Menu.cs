/*
 * Stand-in for the game's menu (plain, global namespace): the menu manager opens a page by its
 * index and returns it; the lobby page has a start button with its text; the main page has a
 * Discord button with an icon; a MenuButton writes its text into the label under it when it wakes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public enum MenuPageIndex { Main, Lobby }

public class MenuManager : MonoBehaviour
{
    public class MenuPageEntry
    {
        public MenuPageIndex menuPageIndex;
        public GameObject menuPage;
    }

    public static MenuManager instance;
    public List<MenuPageEntry> menuPages;

    private void Awake() => instance = this;

    public MenuPage PageOpen(MenuPageIndex menuPageIndex)
    {
        GameObject page = menuPages.Find(entry => entry.menuPageIndex == menuPageIndex).menuPage;
        page.SetActive(true);
        return page.GetComponent<MenuPage>();
    }
}

public class MenuPage : MonoBehaviour
{
}

public class MenuPageMain : MonoBehaviour
{
    public GameObject discordButton;
}

public class MenuPageLobby : MonoBehaviour
{
    public GameObject startButton;
}

public class MenuSelectableElement : MonoBehaviour
{
}

public class MenuSelectionBoxColor : MonoBehaviour
{
    public Color colorIdle;
    public Color colorMoving;
}

public class MenuButton : MonoBehaviour
{
    public string buttonTextString;
    public RectTransform rectTransformSelection;
    public bool resizeButton = true;
    public bool customHoverArea;
    public bool customColors;
    public Color colorNormal;
    public Color colorHover;
    public Color colorClick;

    private void Awake()
    {
        TextMeshProUGUI text = GetComponentInChildren<TextMeshProUGUI>(true);
        if (text) text.text = buttonTextString;
    }
}
