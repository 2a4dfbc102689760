/*
 * Adds a feedback button to the lobby menu page each time the game's menu manager opens that page.
 * A Harmony postfix on PageOpen checks the returned page and checks that the link is an absolute
 * HTTPS address. It then builds a hidden holder carrying the game's selection box, a clickable
 * image, a label styled from the lobby start button's text, and an optional icon borrowed from the
 * main menu's matching button. The holder is switched on only after everything is built, and any
 * exception destroys it. LobbyDiscordGlow gives the label its own glow material copy and destroys
 * that copy along with the holder.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MiteVik.Lobby
{
    /// <summary>
    /// Priority.Last makes Harmony run this postfix after the other postfixes on PageOpen.
    /// </summary>
    [HarmonyPatch(typeof(MenuManager), nameof(MenuManager.PageOpen))]
    [HarmonyPriority(Priority.Last)]
    internal static class LobbyDiscordFeedback
    {
        private const string InviteUrl = "https://discord.example/feedback";
        private const string HolderName = "telvoza Discord Feedback";
        private const string Label = "TELVOZA DISCORD";

        private static readonly Color32 Blurple = new Color32(88, 101, 242, 255);
        private static readonly Color32 LightBlurple = new Color32(224, 227, 255, 255);

        private static void Postfix(MenuPageIndex menuPageIndex, MenuPage __result)
        {
            // The name lookup stops duplicates: if a child with the holder name already exists, an
            // earlier opening added the button.
            if (menuPageIndex != MenuPageIndex.Lobby || !__result || __result.transform.Find(HolderName))
                return;

            // The address is parsed once here, and the parsed Uri is what the click listener
            // captures. A relative or non-HTTPS address means no button at all.
            if (!System.Uri.TryCreate(InviteUrl, System.UriKind.Absolute, out System.Uri invite) ||
                invite.Scheme != System.Uri.UriSchemeHttps)
                return;

            MenuPageLobby lobby = __result.GetComponent<MenuPageLobby>();
            // The start button's text supplies the font, material and style so the label matches
            // the lobby. If it is missing, nothing is built.
            TextMeshProUGUI template = lobby && lobby.startButton ? lobby.startButton.GetComponentInChildren<TextMeshProUGUI>(true) : null;
            if (!template)
                return;

            var holder = new GameObject(HolderName, typeof(RectTransform));
            // The holder is built inactive so the added game components do not initialise before
            // their fields are set. It is activated at the end.
            holder.SetActive(false);
            holder.layer = __result.gameObject.layer;

            RectTransform rect = (RectTransform)holder.transform;
            rect.SetParent(__result.transform, false);
            // Both anchors sit at the middle of the page's right edge, so the position below is an
            // offset from that point.
            rect.anchorMin = rect.anchorMax = new Vector2(1f, 0.5f);
            rect.anchoredPosition = new Vector2(-188.24f, -152f);
            rect.sizeDelta = new Vector2(114f, 23f);

            try
            {
                holder.AddComponent<MenuSelectableElement>();
                holder.AddComponent<MenuSelectionBoxColor>().colorIdle = new Color32(45, 37, 115, 191);
                holder.GetComponent<MenuSelectionBoxColor>().colorMoving = Blurple;

                var button = CreateChild(rect, "Discord feedback button");
                var background = button.gameObject.AddComponent<Image>();
                background.raycastTarget = false;

                var uiButton = button.gameObject.AddComponent<Button>();
                uiButton.targetGraphic = background;
                uiButton.transition = Selectable.Transition.None;
                // No transition and no navigation leave colouring to MenuButton's custom colours
                // and keep keyboard or pad navigation from landing here.
                uiButton.navigation = new Navigation { mode = Navigation.Mode.None };
                uiButton.onClick.AddListener(() => Application.OpenURL(invite.AbsoluteUri));

                var textRect = CreateChild(button, "Label");
                var label = textRect.gameObject.AddComponent<TextMeshProUGUI>();
                label.font = template.font;
                label.fontSharedMaterial = template.fontSharedMaterial;
                label.fontSize = 15f;
                label.fontStyle = template.fontStyle;
                label.color = Blurple;
                label.alignment = TextAlignmentOptions.Center;
                label.raycastTarget = false;

                // With an icon, the label is pushed 20 right and 2 down, and a 14x14 icon sits 28
                // left of the button's centre. Without an icon, the label fills the button.
                Sprite icon = FindDiscordIcon();
                if (icon)
                {
                    textRect.offsetMin = new Vector2(20f, -2f);
                    textRect.offsetMax = new Vector2(0f, -2f);
                    var iconRect = CreateChild(button, "Discord icon");
                    iconRect.anchorMin = iconRect.anchorMax = new Vector2(0.5f, 0.5f);
                    iconRect.anchoredPosition = new Vector2(-28f, 0f);
                    iconRect.sizeDelta = new Vector2(14f, 14f);
                    var image = iconRect.gameObject.AddComponent<Image>();
                    image.sprite = icon;
                    image.preserveAspect = true;
                    image.raycastTarget = false;
                }

                // This must come after the label's material is assigned, because Apply copies
                // fontSharedMaterial.
                holder.AddComponent<LobbyDiscordGlow>().Apply(label, Blurple);
                MenuButton menuButton = button.gameObject.AddComponent<MenuButton>();
                menuButton.buttonTextString = Label;
                menuButton.rectTransformSelection = rect;
                menuButton.resizeButton = false;
                menuButton.customHoverArea = true;
                menuButton.customColors = true;
                menuButton.colorNormal = Blurple;
                menuButton.colorHover = LightBlurple;
                menuButton.colorClick = Color.white;

                holder.SetActive(true);
            }
            catch (System.Exception ex)
            {
                // Destroying the holder also removes any children already created, so the lobby is
                // left as it was.
                Object.Destroy(holder);
                Debug.LogError($"telvoza could not add the Discord feedback button: {ex}");
            }
        }

        /// <summary>
        /// Each step in this chain is null-conditional, so a missing page, button, child path or
        /// Image yields null and the button goes without an icon.
        /// </summary>
        private static Sprite FindDiscordIcon()
        {
            MenuPageMain main = MenuManager.instance
                .menuPages.Find(page => page.menuPageIndex == MenuPageIndex.Main)?.menuPage
                ?.GetComponent<MenuPageMain>();
            return main?.discordButton
                ?.transform.Find("Animation/Image")
                ?.GetComponent<Image>()
                ?.sprite;
        }

        /// <summary>
        /// The child stretches to fill its parent with zero offsets and takes the parent's layer.
        /// Callers then adjust anchors or offsets as needed.
        /// </summary>
        private static RectTransform CreateChild(RectTransform parent, string name)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer }.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            return rect;
        }
    }

    /// <summary>
    /// Owns one material instance per button and frees it when the component is destroyed.
    /// </summary>
    internal sealed class LobbyDiscordGlow : MonoBehaviour
    {
        private Material material;

        internal void Apply(TextMeshProUGUI label, Color glow)
        {
            Material source = label.fontSharedMaterial;
            // A material whose shader has no _GlowColor property gets no glow, and the label keeps
            // its shared material.
            if (!source || !source.HasProperty("_GlowColor"))
                return;

            // Working on a copy keeps the glow off the start button, whose shared material the
            // label was given.
            material = new Material(source);
            material.EnableKeyword("GLOW_ON");
            material.SetColor("_GlowColor", glow);
            material.SetFloat("_GlowInner", 0.05f);
            material.SetFloat("_GlowOuter", 0.20f);
            label.fontSharedMaterial = material;
            // extraPadding gives the text mesh room for the outer glow.
            label.extraPadding = true;
        }

        private void OnDestroy()
        {
            // A material made with new Material is not freed with the GameObject, so it is
            // destroyed here.
            if (material) Object.Destroy(material);
        }
    }
}
