/*
 * Builds a small copy of the game's bag HUD out of engine objects and drives it through the same
 * item-manager and save-loader calls the game makes, so the plug-in's patches can act on it. The
 * constructor wires the item manager, the save helper and the save loader onto the player and save
 * objects and fills the manager's parallel lists of cards and hotkey texts. The tests always call
 * Start first, then EquipBag or LoadSave to change the capacity, Frame to run one player-loop
 * frame, and Print to dump the HUD as text. Dispose takes the three root objects out of the live
 * list; everything else hangs beneath them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// The game's part: the bag HUD as the game's scene holds it (a canvas scaled by half, the
    /// held-item image, a slot holder with a layout group and five vanilla cards one cell apart
    /// leftward from the held item, the selection arrow, and the two HUD panels), the player with
    /// its item manager, the save loader, and the game's calls into them.
    /// </summary>
    public sealed class GameScene : IDisposable
    {
        /// <summary>Distance between neighbouring slot cards in the HUD's units.</summary>
        public const float Cell = 125f;

        /// <summary>
        /// The canvas gets a RectTransform so that everything placed beneath it by Add has an
        /// anchored position; items made by Item hang under Player, so the three roots cover every
        /// object this class creates.
        /// </summary>
        public readonly GameObject Canvas = new GameObject("Canvas", typeof(RectTransform));
        public readonly GameObject Player = new GameObject("Player");
        public readonly GameObject SaveSystem = new GameObject("SaveSystem");
        public readonly ItemManager Manager;
        public readonly TestSave Save;
        public readonly RectTransform SlotHolder;
        public readonly RectTransform HeldItemPanels;
        public readonly RectTransform ActiveEventPanel;

        public GameScene()
        {
            // The half scale changes only world positions; anchoredPosition reads the local value,
            // so Print and the tests see unscaled HUD units, with card 0 reading -125 rather than
            // -62.5.
            Canvas.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
            Manager = Player.AddComponent<ItemManager>();
            // The save helper is given the same manager instance that the game calls go through.
            Player.AddComponent<PlayerSaveHelper>().itemManager = Manager;
            Save = SaveSystem.AddComponent<TestSave>();
            Save.player = Player;
            Manager.baseSlotItem = Item("Hand");
            // All five cards share this sprite, and a card with no item is expected to show
            // "empty_slot" after a load.
            Manager.defaultSprite = new Sprite { name = "empty_slot" };

            RectTransform hud = Add("BagHud", Canvas.transform, new Vector2(600f, -400f));
            Manager.baseItemImage = Add("HeldItemImage", hud, Vector2.zero).gameObject.AddComponent<Image>();
            SlotHolder = Add("SlotHolder", hud, Vector2.zero);
            // The plug-in's row layout is expected to switch this group off so that it cannot
            // restack the cards.
            SlotHolder.gameObject.AddComponent<HorizontalLayoutGroup>();
            for (int i = 0; i < 5; i++)
            {
                // Card i sits one cell per step left of the held item, which is at 0: card 0 at
                // -125 and card 4 at -625.
                RectTransform card = Add("BagSlot_" + i, SlotHolder, new Vector2(-Cell * (i + 1), 0f));
                card.gameObject.AddComponent<Image>().sprite = Manager.defaultSprite;
                // The hotkey text is created before the label, so it is the card's first text
                // child; the hotkey list stays index-aligned with bagSlotImages, and Print pairs
                // them by index.
                Manager.bagSlotHotkeyTexts.Add(Add("Hotkey", card, new Vector2(-40f, 40f)).gameObject.AddComponent<TextMeshProUGUI>());
                Add("Label", card, new Vector2(0f, -40f)).gameObject.AddComponent<TextMeshProUGUI>().text = "Slot";
                Manager.bagSlotImages.Add(card.gameObject);
            }

            // The arrow is made after the slot holder, so it is drawn over the cards; it starts on
            // the held item at x 0.
            Image arrow = Add("ItemIndicator", hud, Vector2.zero).gameObject.AddComponent<Image>();
            arrow.rectTransform.sizeDelta = new Vector2(110f, 110f);
            arrow.sprite = new Sprite { name = "indicator" };
            // This colour prints as #FFCC00FF; it remains when the settings give a highlight
            // colour that cannot be parsed.
            arrow.color = new Color(1f, 0.8f, 0f, 1f);
            Manager.itemIndicatorImage = arrow;
            Manager.indicatorStartXValue = 0f;
            // With a start of 0 and a step of -Cell, slot n lines up with the vanilla single row
            // at x = -125·n, which is where card n-1 sits.
            Manager.indicatorMoveValue = -Cell;

            // The panels sit directly on the canvas, not under the HUD, so their positions are
            // read in canvas units.
            HeldItemPanels = Add("HeldItemPanels", Canvas.transform, new Vector2(600f, -250f));
            ActiveEventPanel = Add("ActiveEventPanel", Canvas.transform, new Vector2(900f, -250f));
        }

        public void Start() => Manager.InitItemManager();

        public void EquipBag(int capacity)
        {
            // The capacity passed in is the vanilla bag's; the tests expect the patched call to
            // turn 3, 4 and 5 into the configured totals.
            Manager.currentBag = new Bag { slotCapacity = capacity };
            Manager.HandleBagSlots(capacity);
        }

        /// <summary>Loads a save whose bag has the vanilla capacity and holds the items (empty: none).</summary>
        public void LoadSave(int capacity, IEnumerable<string> items)
        {
            Save.savedBag = new Bag { slotCapacity = capacity };
            // The save loader outlives each call, so earlier entries are cleared before the new
            // list is built.
            Save.savedBagSlots.Clear();
            // A null or empty name becomes a null entry, which is an empty slot; the other names
            // become new items under Player.
            foreach (string item in items) Save.savedBagSlots.Add(string.IsNullOrEmpty(item) ? null : Item(item));
            Save.LoadItemManager();
        }

        public void Frame() => PlayerLoop.RunFrame();

        public void Print(TextWriter output)
        {
            // If no item is held, "none" is printed.
            output.WriteLine($"Available slots: {Manager.availableSlots}, selected slot: {Manager.currentSlotIndex}, held item: {Manager.heldItem?.name ?? "none"}");
            for (int i = 0; i < Manager.bagSlotImages.Count; i++)
            {
                GameObject card = Manager.bagSlotImages[i];
                // The hotkey list may be shorter than the card list; a card without a hotkey
                // prints "none".
                TextMeshProUGUI hotkey = i < Manager.bagSlotHotkeyTexts.Count ? Manager.bagSlotHotkeyTexts[i] : null;
                string hotkeyText = hotkey == null ? "none" : $"\"{hotkey.text}\" {(hotkey.gameObject.activeSelf ? "shown" : "hidden")}";
                // The name is left-aligned in 20 characters, and "shown " and "hidden" are both
                // six characters long, so the columns line up; the run tests match fragments such
                // as "BagSlot_Expanded_5   shown  at (0, 375)" character for character.
                output.WriteLine($"  {card.name,-20} {(card.activeSelf ? "shown " : "hidden")} at {Format(card.GetComponent<RectTransform>().anchoredPosition)}"
                    + $", sprite {card.GetComponent<Image>().sprite?.name}, hotkey {hotkeyText}");
            }
            Color c = Manager.itemIndicatorImage.color;
            output.WriteLine($"Selection arrow at {Format(Manager.itemIndicatorImage.rectTransform.anchoredPosition)}, colour #{Byte(c.r)}{Byte(c.g)}{Byte(c.b)}{Byte(c.a)}");
            output.WriteLine($"HeldItemPanels at {Format(HeldItemPanels.anchoredPosition)}");
            output.WriteLine($"ActiveEventPanel at {Format(ActiveEventPanel.anchoredPosition)}");
        }

        public void Dispose()
        {
            // Destroy only takes the objects out of the live list; the fields still refer to them.
            Object.Destroy(Canvas);
            Object.Destroy(Player);
            Object.Destroy(SaveSystem);
        }

        private GameObject Item(string name)
        {
            var item = new GameObject(name);
            item.transform.SetParent(Player.transform, false);
            // Each item's icon sprite is named after it, so "a" gets "a_icon", which is what the
            // load test expects on its card.
            item.AddComponent<BaseItem>().itemData = new ItemData { iconSprite = new Sprite { name = name + "_icon" } };
            return item;
        }

        private static RectTransform Add(string name, Transform parent, Vector2 position)
        {
            // The cast holds because the GameObject constructor, given typeof(RectTransform),
            // makes a RectTransform the object's transform.
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            // worldPositionStays is false, so the anchoredPosition set next is taken relative to
            // the parent as given.
            rect.SetParent(parent, false);
            rect.anchoredPosition = position;
            return rect;
        }

        /// <summary>
        /// The invariant culture and the "0.##" format keep the output the same on every machine:
        /// 62.5 prints as "62.5" and 375 as "375".
        /// </summary>
        private static string Format(Vector2 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", v.x, v.y);

        /// <summary>
        /// The channel is scaled to 0–255, rounded and written as two upper-case hex digits, so 0.8
        /// becomes 204, which is "CC".
        /// </summary>
        private static string Byte(float channel) => ((int)Math.Round(channel * 255f)).ToString("X2");
    }
}
