/*
 * Checks the Discord feedback button the plug-in adds to the lobby page. Each lobby gets exactly
 * one holder, however often the page opens. The button is styled from the lobby's start-button
 * text and the main page's Discord icon, and its label uses a glowing copy of the text material
 * that is destroyed with it. The second test takes away, one at a time, each thing the button
 * borrows from the menu, and checks that the button adapts or that nothing is left behind.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RandomExtractionOrder.Tests
{
    public class LobbyTests : PluginTest
    {
        private const string Holder = "telvoza Discord Feedback";

        /// <summary>
        /// Single throws unless exactly one page has the index.
        /// </summary>
        private static GameObject Page(MenuPageIndex index) =>
            MenuManager.instance.menuPages.Single(page => page.menuPageIndex == index).menuPage;

        /// <summary>
        /// Passing true finds the label even while the start button is inactive.
        /// </summary>
        private static TextMeshProUGUI StartText =>
            Page(MenuPageIndex.Lobby).GetComponent<MenuPageLobby>().startButton.GetComponentInChildren<TextMeshProUGUI>(true);

        private static Transform OpenLobby() => MenuManager.instance.PageOpen(MenuPageIndex.Lobby).transform.Find(Holder);

        [Fact]
        public void OpeningTheLobbyAddsOneStyledFeedbackButtonThatOpensTheInvite()
        {
            Load();
            Material shared = StartText.fontSharedMaterial;
            Sprite icon = Page(MenuPageIndex.Main).transform.Find("Discord Button/Animation/Image").GetComponent<Image>().sprite;

            Transform holder = OpenLobby();
            // A second open must reuse the holder, which the Single below counts among its
            // siblings.
            OpenLobby();
            Assert.Single(holder.parent.Cast<Transform>(), child => child.name == Holder);
            Assert.True(holder.gameObject.activeInHierarchy);
            Assert.Null(MenuManager.instance.PageOpen(MenuPageIndex.Main).transform.Find(Holder));

            TextMeshProUGUI label = holder.GetComponentInChildren<TextMeshProUGUI>();
            Assert.Equal("TELVOZA DISCORD", label.text);
            Assert.Same(StartText.font, label.font);
            Assert.Equal(StartText.fontStyle, label.fontStyle);
            Material glow = label.fontSharedMaterial;
            // The label gets its own material with the same shader, so turning glow on leaves the
            // start button's shared material without GLOW_ON.
            Assert.NotSame(shared, glow);
            Assert.Same(shared.shader, glow.shader);
            Assert.True(glow.IsKeywordEnabled("GLOW_ON"));
            Assert.NotEqual(default, glow.GetColor("_GlowColor"));
            Assert.False(shared.IsKeywordEnabled("GLOW_ON"));
            Assert.Same(icon, holder.Find("Discord feedback button/Discord icon").GetComponent<Image>().sprite);

            holder.GetComponentInChildren<Button>().onClick.Invoke();
            Assert.Contains("Application.OpenURL: https://discord.example/feedback", Log);
            Object.Destroy(holder.gameObject);
            // Destroying the holder must destroy the glow copy too; a destroyed Unity object
            // converts to false.
            Assert.False(glow);
        }

        [Fact]
        public void TheButtonFollowsWhatTheMenuHasAndLeavesNothingWhenItFails()
        {
            Load();
            // Without the main page's icon the label fills the button.
            Object.Destroy(Page(MenuPageIndex.Main).transform.Find("Discord Button/Animation/Image").gameObject);
            Transform button = OpenLobby().Find("Discord feedback button");
            Assert.Null(button.Find("Discord icon"));
            Assert.Equal(Vector2.zero, ((RectTransform)button.Find("Label")).offsetMin);

            // A text material without _GlowColor stays shared.
            GameScene.Load();
            Material plain = StartText.fontSharedMaterial = new Material(new Shader("Plain"));
            Assert.Same(plain, OpenLobby().GetComponentInChildren<TextMeshProUGUI>().fontSharedMaterial);

            GameScene.Load();
            Object.Destroy(StartText);
            // Without the start button's text nothing can be styled, and no holder is left in the
            // lobby.
            Assert.Null(OpenLobby());

            // A menu manager without its page list fails the icon lookup.
            GameScene.Load();
            MenuManager menu = MenuManager.instance;
            // A second MenuManager goes under the menu; after that, no holder is added and the
            // failure is logged instead.
            new GameObject("Menu without pages").AddComponent<MenuManager>().transform.SetParent(menu.transform);
            Assert.Null(menu.PageOpen(MenuPageIndex.Lobby).transform.Find(Holder));
            Assert.Contains("telvoza could not add the Discord feedback button", Log);
        }
    }
}
