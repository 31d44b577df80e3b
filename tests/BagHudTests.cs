/*
 * Checks the plug-in's effect on the bag HUD. Each test builds a fresh GameScene, calls Start,
 * equips or loads a bag through the patched game calls, and then reads the manager's lists, the
 * card positions and the arrow. StartedPlugin runs once for the class as an xUnit class fixture,
 * so every test sees the same settings: vanilla bags of 3, 4 and 5 slots become 8, 5 and 12 slots,
 * with five positions per row.
 */
using System.IO;
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BigBag.Tests
{
    /// <summary>
    /// The plug-in started once in this process, as the example starts it, from a settings file
    /// with SmallBagCapacity 8, LargeBagCapacity 12 (MediumBagCapacity stays 5), SlotsPerRow 5 and
    /// a red highlight.
    /// </summary>
    public sealed class StartedPlugin
    {
        public StartedPlugin()
        {
            string game = Directory.CreateTempSubdirectory("bigbag-game-").FullName;
            Directory.CreateDirectory(Path.Combine(game, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(game, "BepInEx", "config", "IxtaVex.IslandMarketSimulator.BigBag.cfg"),
                "[背包扩容 - Bag Capacity]\nSmallBagCapacity = 8\nLargeBagCapacity = 12\nSlotsPerRow = 5\n"
                + "[背包高亮 - Bag Highlight]\nBagHighlightColor = #FF0000\n");
            // The settings file is written under this new folder, so the folder becomes the
            // process's working directory before the game starts.
            Directory.SetCurrentDirectory(game);
            Program.StartGame(null, false);
        }
    }

    /// <summary>Each bag job, through the game's calls that the plug-in patches.</summary>
    public class BagHudTests : IClassFixture<StartedPlugin>
    {
        private static void AssertAt(float x, float y, Vector2 position)
        {
            // The comparison is exact; every expected value is a multiple of 62.5, which a float
            // holds exactly.
            Assert.Equal((x, y), (position.x, position.y));
        }

        private static Vector2 At(GameObject card) => card.GetComponent<RectTransform>().anchoredPosition;

        [Fact]
        public void StartedPluginReachesTheGamesBagCall()
        {
            using var scene = new GameScene();
            scene.Start();
            scene.EquipBag(3);

            Assert.Equal(8, scene.Manager.availableSlots);
            // Eight slots include the held item, so seven cards are shown: the scene's five plus
            // two clones.
            Assert.Equal(7, scene.Manager.bagSlotImages.Count(card => card.activeSelf));
        }

        [Fact]
        public void CapacityClonesMissingCardsAndHidesThosePastIt()
        {
            using var scene = new GameScene();
            scene.Start();
            scene.EquipBag(5);
            var cards = scene.Manager.bagSlotImages;

            // Twelve slots need eleven cards, so six clones are added after the five scene cards;
            // the clone names carry on from the list index, as in "BagSlot_Expanded_10".
            Assert.Equal(11, cards.Count);
            Assert.Equal("BagSlot_Expanded_10", cards[10].name);
            Assert.All(cards, card => Assert.True(card.activeSelf));
            Assert.Equal((12, 11), (scene.Manager.availableSlots, scene.Manager.bagSlots.Count));

            scene.EquipBag(4);
            // Shrinking the bag hides the extra cards instead of removing them, so the list stays
            // at eleven.
            Assert.Equal(new[] { true, true, true, true, false, false, false, false, false, false, false }, cards.Select(card => card.activeSelf));
            Assert.Equal((5, 4), (scene.Manager.availableSlots, scene.Manager.bagSlots.Count));
        }

        [Fact]
        public void ClonesContinueTheLineInRowsAndStayThereEachFrame()
        {
            using var scene = new GameScene();
            scene.Start();
            scene.EquipBag(5);
            var cards = scene.Manager.bagSlotImages;

            // Card i is slot s = i + 1, placed at (-125·(s mod 5), 125·(s div 5)); for card 9, s =
            // 10 gives (0, 250).
            float[,] expected = { { -125, 0 }, { -250, 0 }, { -375, 0 }, { -500, 0 }, { 0, 125 },
                { -125, 125 }, { -250, 125 }, { -375, 125 }, { -500, 125 }, { 0, 250 }, { -125, 250 } };
            for (int i = 0; i < cards.Count; i++) AssertAt(expected[i, 0], expected[i, 1], At(cards[i]));
            // The layout group must be off, or it would pull the cards back into a single line.
            Assert.False(scene.SlotHolder.GetComponent<LayoutGroup>().enabled);

            // With the game's own Update off, only the plug-in's LateUpdate puts the card back.
            scene.Manager.enabled = false;
            cards[9].GetComponent<RectTransform>().anchoredPosition = new Vector2(40f, 40f);
            scene.Frame();
            AssertAt(0, 250, At(cards[9]));
        }

        [Fact]
        public void ArrowOverlaysTheSelectedCardInTheHighlightColour()
        {
            using var scene = new GameScene();
            scene.Start();
            scene.EquipBag(5);
            RectTransform arrow = scene.Manager.itemIndicatorImage.rectTransform;

            // Slot 7 is column 2 of row 1, which is (-250, 125); the next slot, 8, is (-375, 125);
            // slot 0 is the held item at (0, 0).
            scene.Manager.SwitchToSlot(7);
            AssertAt(-250, 125, arrow.anchoredPosition);
            scene.Manager.SwitchSlot();
            AssertAt(-375, 125, arrow.anchoredPosition);
            scene.Manager.SwitchToSlot(0);
            AssertAt(0, 0, arrow.anchoredPosition);
            Color colour = scene.Manager.itemIndicatorImage.color;
            // The red comes from BagHighlightColor #FF0000 in the fixture's settings.
            Assert.Equal((1f, 0f, 0f, 1f), (colour.r, colour.g, colour.b, colour.a));

            scene.Manager.SwitchToSlot(10);
            // The arrow is moved away by hand, and one frame must put it back on slot 10, column 0
            // of row 2.
            arrow.anchoredPosition = Vector2.zero;
            scene.Frame();
            AssertAt(0, 250, arrow.anchoredPosition);
        }

        [Fact]
        public void HotkeyNumbersAreClearedAndHiddenOnEveryCard()
        {
            using var scene = new GameScene();
            scene.Start();
            scene.EquipBag(5);
            var hotkeys = scene.Manager.bagSlotHotkeyTexts;
            var cards = scene.Manager.bagSlotImages;

            Assert.Equal(11, hotkeys.Count);
            Assert.Same(cards[10], hotkeys[10].transform.parent.gameObject);
            // Index 1 is the label, because Hotkey was created under the card first and children
            // are collected in order; the clone's label is cleared, while the original card keeps
            // "Slot".
            Assert.Equal("", cards[10].GetComponentsInChildren<TextMeshProUGUI>(true)[1].text);
            Assert.Equal("Slot", cards[0].GetComponentsInChildren<TextMeshProUGUI>(true)[1].text);

            scene.Manager.UpdateBagSlotHotkeyTexts();
            // After an update and after a refresh alike, every hotkey, clones included, must stay
            // empty and hidden.
            Assert.All(hotkeys, text => Assert.Equal(("", false), (text.text, text.gameObject.activeSelf)));
            scene.Manager.RefreshBagSlotHotkeyTexts();
            Assert.All(hotkeys, text => Assert.Equal(("", false), (text.text, text.gameObject.activeSelf)));
        }

        [Fact]
        public void PanelsRiseByTheExtraRowsAndReturnWithEightSlotsOrFewer()
        {
            using var scene = new GameScene();
            scene.Start();

            scene.EquipBag(5);
            // With twelve slots both panels rise by 312.5 from -250; only y changes.
            AssertAt(600, 62.5f, scene.HeldItemPanels.anchoredPosition);
            AssertAt(900, 62.5f, scene.ActiveEventPanel.anchoredPosition);

            scene.EquipBag(3);
            // Eight slots count as "eight or fewer", so the panels go back to their original
            // height.
            AssertAt(600, -250, scene.HeldItemPanels.anchoredPosition);
            AssertAt(900, -250, scene.ActiveEventPanel.anchoredPosition);
        }

        [Fact]
        public void SaveLoadReappliesTheCapacityToItemsCardsAndSelection()
        {
            using var scene = new GameScene();
            scene.Start();
            scene.EquipBag(5);
            // Slot 11 is selected before the load so that the load has to pull the selection back
            // inside the smaller bag.
            scene.Manager.SwitchToSlot(11);

            // The empty name leaves slot 2 empty; the bag holds only seven cards, so "h" and "i"
            // are dropped.
            scene.LoadSave(3, new[] { "a", "", "c", "d", "e", "f", "g", "h", "i" });

            Assert.Equal(8, scene.Manager.availableSlots);
            Assert.Equal(new[] { "a", null, "c", "d", "e", "f", "g" }, scene.Manager.bagSlots.Select(item => item?.name));
            // Cards past the capacity keep the default sprite even though they are hidden.
            Assert.Equal(new[] { "a_icon", "empty_slot", "c_icon", "d_icon", "e_icon", "f_icon", "g_icon", "empty_slot", "empty_slot", "empty_slot", "empty_slot" },
                scene.Manager.bagSlotImages.Select(card => card.GetComponent<Image>().sprite.name));
            Assert.False(scene.Manager.bagSlotImages[7].activeSelf);
            // The selection is clamped to 7, the last slot, whose card is index 6 and holds "g".
            Assert.Equal((7, "g"), (scene.Manager.currentSlotIndex, scene.Manager.heldItem.name));
        }
    }
}
