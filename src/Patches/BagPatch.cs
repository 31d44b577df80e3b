using BigBag.Configuration;
using HarmonyLib;
using Il2CppSystem.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BigBag.Patches
{
    /// <summary>
    /// Expands the bag hotbar. Each vanilla bag capacity (3/4/5) is mapped to the configured
    /// capacity, and every missing slot card is CLONED from the first vanilla slot, so it has the
    /// same size and components as the real slots. The vanilla cards that fit in the first row
    /// keep their own positions; the other cards continue the same left line from the held item,
    /// wrapping into further rows of PerRow() cards.
    /// </summary>
    internal static class BagPatch
    {
        internal const int MaxPerRow = 20;

        /// <summary>
        /// Only the vanilla capacities 3, 4 and 5 are remapped. Any other value, or a missing
        /// config, passes through unchanged.
        /// </summary>
        internal static int ResolveCapacity(int orig)
        {
            var c = Configuration.ConfigManager.Instance;
            if (c == null) return orig;

            int target;
            switch (orig)
            {
                case 3: target = c.SmallBagCapacity.Value;  break;
                case 4: target = c.MediumBagCapacity.Value; break;
                case 5: target = c.LargeBagCapacity.Value;  break;
                default: return orig;
            }

            // The configured capacity counts the held item as one slot, so the bag gets one card
            // fewer. A setting of 8 yields 7 bag slots, and ResizeBagData then reports 8 available
            // slots. Settings of 0 and 1 both give 0.
            return Mathf.Max(0, target - 1);
        }

        internal static int PerRow()
        {
            int n = Configuration.ConfigManager.Instance?.SlotsPerRow?.Value ?? MaxPerRow;
            // Clamped to 2..20; without a config a row holds 20.
            return Mathf.Clamp(n, 2, MaxPerRow);
        }

        // ---------------------------------------------------------------- spare clone pool

        /// <summary>
        /// Ensure <paramref name="count"/> slot cards exist, cloning the first vanilla slot for
        /// every missing one. Idempotent: only clones what is missing.
        /// </summary>
        internal static void EnsureSlots(ItemManager mgr, int count)
        {
            if (mgr == null || mgr.bagSlotImages == null || count <= 0) return;
            if (mgr.bagSlotImages.Count == 0) return;

            // Remember the original image count BEFORE we add clones, so the real cards can be
            // told apart from the clones.
            if (_origImgCount <= 0) _origImgCount = mgr.bagSlotImages.Count;

            GameObject baseSlot = mgr.bagSlotImages[0];
            if (baseSlot == null) return;
            Transform parent = baseSlot.transform.parent;

            // Any layout group up the chain would reflow the children and undo
            // the anchoredPosition writes.
            KillLayouts(parent);
            SkipLayout(baseSlot);

            // This count includes clones from earlier calls, so repeated calls clone only the
            // shortfall, and a count at or below it adds nothing.
            int origCount = mgr.bagSlotImages.Count;

            for (int i = origCount; i < count; i++)
            {
                GameObject clone = Object.Instantiate(baseSlot, parent);
                clone.name = "BagSlot_Expanded_" + i;
                // Clones start hidden and stay hidden until a visibility pass turns them on.
                clone.SetActive(false);
                mgr.bagSlotImages.Add(clone);

                RectTransform crt = clone.GetComponent<RectTransform>();
                RectTransform brt = baseSlot.GetComponent<RectTransform>();
                if (crt != null && brt != null)
                {
                    // Matching anchors and pivot keeps PlaceSlots' anchoredPosition writes in the
                    // same frame of reference as the real cards.
                    crt.anchorMin = brt.anchorMin;
                    crt.anchorMax = brt.anchorMax;
                    crt.pivot = brt.pivot;
                    crt.sizeDelta = brt.sizeDelta;
                    crt.localScale = brt.localScale;
                }

                SkipLayout(clone);
            }

            // Run the layout/indicator fix from Unity's LateUpdate as well.
            HookLateUpdate(mgr, parent);

            PlaceSlots(mgr);
            WireHotkeys(mgr);
        }

        // ---------------------------------------------------------------- flat left line

        /// <summary>
        /// Re-position the cloned cards onto the left line after every layout rebuild.
        /// The real vanilla cards that fit in the first row stay where they are; the rest and
        /// BagSlot_Expanded_N continue from the held item in rows of PerRow(), stepping by the
        /// same cell size along x and between rows.
        /// </summary>
        internal static void PlaceSlots(ItemManager mgr)
        {
            if (mgr == null || mgr.bagSlotImages == null || mgr.bagSlotImages.Count == 0) return;

            GameObject firstSlot = mgr.bagSlotImages[0];
            if (firstSlot == null) return;

            KillLayouts(firstSlot.transform);

            // A different manager invalidates every cached position and step; RememberOrig below
            // re-derives them.
            if (_indMgr != mgr)
            {
                _indMgr = mgr;
                _origPos = null;
                _origN = 0;
                _gotBaseY = false;
                _slotDx = 0f;
                _slotDy = 0f;
            }

            RememberOrig(mgr);

            // How many are real vanilla cards (rest are our clones).
            int n = _origN > 0 ? _origN : (_origImgCount > 0 ? _origImgCount : 1);
            float dx = _slotDx;
            // The row step defaults to the size of the x step, then to 125 when neither is usable.
            float dy = _slotDy > 1f ? _slotDy : Mathf.Abs(dx);
            if (dy < 1f) dy = 125f;
            int perRow = PerRow();

            for (int i = 0; i < mgr.bagSlotImages.Count; i++)
            {
                GameObject slot = mgr.bagSlotImages[i];
                if (slot == null) continue;

                SkipLayout(slot);

                if (i < n && i + 1 < perRow) continue;   // real vanilla cards in the first row keep their own position
                RectTransform srt = slot.GetComponent<RectTransform>();
                if (srt == null) continue;

                int position = i + 1;     // 0 => base item occupies this spot instead
                // The held item takes grid position 0, so card index i sits at position i + 1.
                // With PerRow() = 5, i = 6 gives position 7, which is row 1, col 2: two x steps
                // from the held item and one row step up.
                int row = position / perRow;
                int col = position % perRow;
                srt.anchoredPosition = new Vector2(_heldPos.x + dx * col,
                                                   _rowY + dy * row);
            }

            HeldItemPanelsPatch.Apply(mgr);
        }

        // ---------------------------------------------------------------- registry / data

        internal static void ResizeBagData(ItemManager mgr, int targetCount)
        {
            if (mgr == null) return;
            if (targetCount < 0) targetCount = 0;

            List<GameObject> cur = mgr.bagSlots ?? new List<GameObject>();

            List<GameObject> fresh = new List<GameObject>(targetCount);
            for (int i = 0; i < targetCount; i++)
            {
                // Items keep their index up to targetCount. Entries past it are dropped, and new
                // slots start null.
                fresh.Add(i < cur.Count ? cur[i] : null);
            }

            mgr.bagSlots = fresh;
            // availableSlots includes the held-item slot at index 0, hence the + 1, and the
            // selection is clamped into 0..availableSlots - 1. Example: 7 bag slots give 8, and an
            // index of 9 becomes 7.
            mgr.availableSlots = targetCount + 1;
            if (mgr.currentSlotIndex >= mgr.availableSlots) mgr.currentSlotIndex = mgr.availableSlots - 1;
            if (mgr.currentSlotIndex < 0) mgr.currentSlotIndex = 0;
        }

        // ---------------------------------------------------------------- visibility

        internal static void RefreshSlots(ItemManager mgr, int activeCount)
        {
            if (mgr == null || mgr.bagSlotImages == null) return;

            for (int i = 0; i < mgr.bagSlotImages.Count; i++)
            {
                GameObject slot = mgr.bagSlotImages[i];
                if (slot == null) continue;

                // Cards past the capacity are hidden and reset to the default sprite. Visible
                // cards show their item's icon, or the default sprite when empty.
                bool active = i < activeCount;
                slot.SetActive(active);

                Image img = slot.GetComponent<Image>();
                if (img == null) continue;

                if (!active)
                {
                    img.sprite = mgr.defaultSprite;
                    continue;
                }

                // mgr.bagSlots is read without a null check, so ResizeBagData must have set it
                // first.
                GameObject item = (i < mgr.bagSlots.Count) ? mgr.bagSlots[i] : null;
                BaseItem bi = (item != null) ? item.GetComponent<BaseItem>() : null;
                img.sprite = (bi != null && bi.itemData != null)
                    ? bi.itemData.iconSprite
                    : mgr.defaultSprite;
            }
        }

        // ---------------------------------------------------------------- held item

        internal static void SyncHeldItem(ItemManager mgr)
        {
            if (mgr == null) return;

            // Index 0 is the base slot item, and index k maps to bagSlots[k - 1]. An out-of-range
            // index leaves no held item.
            if (mgr.currentSlotIndex == 0)
            {
                mgr.heldItem = mgr.baseSlotItem;
                return;
            }

            int bagIdx = mgr.currentSlotIndex - 1;
            mgr.heldItem = (bagIdx >= 0 && bagIdx < mgr.bagSlots.Count)
                ? mgr.bagSlots[bagIdx]
                : null;
        }

        /// <summary>
        /// Moves the selection arrow: onto the active card when it is visible, otherwise onto the
        /// grid cell x = startX + step.x * col, y = baseY + step.y * row. The base Y is captured
        /// once, so it is never recomputed from our own already-written value.
        /// </summary>
        internal static void RefreshIndicator(ItemManager mgr)
        {
            if (mgr == null || mgr.itemIndicatorImage == null) return;

            ApplyColor(mgr);

            RectTransform irt = mgr.itemIndicatorImage.rectTransform;
            if (irt == null) return;

            if (_indMgr != mgr)
            {
                _indMgr = mgr;
                _gotBaseY = false;
                _origPos = null;      // origin / step must be re-derived for the new slot set
                _slotDx = _slotDy = 0f;
            }

            if (mgr.currentSlotIndex <= 0)
            {
                // The base Y is read from the arrow's position before anything here first writes it
                // for this manager (here or before the card overlay below), and is reused afterwards.
                if (!_gotBaseY) { _indBaseY = irt.anchoredPosition.y; _gotBaseY = true; }
                irt.anchoredPosition = new Vector2(mgr.indicatorStartXValue, _indBaseY);
                return;
            }

            // Overlay the ACTIVE slot card so the arrow marks exactly that card. Align
            // RectTransform centers, not raw pivot positions.
            int idx = mgr.currentSlotIndex - 1;
            if (mgr.bagSlotImages != null && idx >= 0 && idx < mgr.bagSlotImages.Count)
            {
                GameObject s = mgr.bagSlotImages[idx];
                RectTransform srt = s != null ? s.GetComponent<RectTransform>() : null;
                // Hidden cards, those past the capacity, fall through to the grid fallback
                // instead.
                if (srt != null && s.activeInHierarchy)
                {
                    if (!_gotBaseY) { _indBaseY = irt.anchoredPosition.y; _gotBaseY = true; }
                    AlignCenters(irt, srt);
                    return;
                }
            }

            Vector2 step = Step(mgr);

            (int row, int col) = IndexRowCol(mgr.currentSlotIndex);
            // Back-computes the row-0 Y from wherever the arrow sits now, so a first capture made
            // while a later row is selected still gives the base row. Example: y = 300, step.y =
            // 125, row 1 gives a base of 175.
            if (!_gotBaseY) { _indBaseY = irt.anchoredPosition.y - step.y * row; _gotBaseY = true; }

            // Fallback when the active card is missing or hidden.
            irt.anchoredPosition = new Vector2(mgr.indicatorStartXValue + step.x * col,
                                               _indBaseY + step.y * row);
        }

        private static void AlignCenters(RectTransform indicator, RectTransform slot)
        {
            Vector3 slotCenter = slot.TransformPoint(slot.rect.center);
            Vector3 indCenter = indicator.TransformPoint(indicator.rect.center);
            // Shifting by the world-space difference of the rect centers lines the two up even
            // when pivots, anchors or parents differ.
            indicator.position += slotCenter - indCenter;
        }

        // ---------------------------------------------------------------- selection indicator color

        /// <summary>
        /// Recolor the selected-slot arrow from settings. An empty or unparsable setting restores
        /// the arrow's original color.
        /// </summary>
        internal static void ApplyColor(ItemManager mgr)
        {
            if (mgr == null || mgr.itemIndicatorImage == null) return;

            if (_colorMgr != mgr)
            {
                // The base colour is captured the first time each manager is seen, before this
                // method overwrites it.
                _indBaseColor = mgr.itemIndicatorImage.color;
                _colorMgr = mgr;
            }

            string hex = Configuration.ConfigManager.Instance?.BagHighlightColor?.Value;
            if (string.IsNullOrWhiteSpace(hex)) { mgr.itemIndicatorImage.color = _indBaseColor; return; }

            // TryParseHtmlString accepts HTML-style values such as #RRGGBB; anything it rejects
            // restores the base colour.
            mgr.itemIndicatorImage.color = ColorUtility.TryParseHtmlString(hex, out Color c) ? c : _indBaseColor;
        }

        // ---------------------------------------------------------------- hotkey counters

        /// <summary>
        /// Keep a hotkey text entry for EVERY slot card, indexed like the slot images, so
        /// vanilla's clear/refresh loops always have a Text target. For cloned cards the text
        /// matching the template's hotkey text is picked.
        /// </summary>
        internal static void WireHotkeys(ItemManager mgr)
        {
            if (mgr == null || mgr.bagSlotImages == null) return;

            var list = mgr.bagSlotHotkeyTexts;
            if (list == null)
            {
                list = new Il2CppSystem.Collections.Generic.List<TextMeshProUGUI>();
                mgr.bagSlotHotkeyTexts = list;
            }

            GameObject template = mgr.bagSlotImages.Count > 0 ? mgr.bagSlotImages[0] : null;
            // This is the hotkey text of the first vanilla card, which every clone was copied
            // from. It is read before the list is padded.
            TextMeshProUGUI templateHotkey = list.Count > 0 ? list[0] : null;

            while (list.Count < mgr.bagSlotImages.Count) list.Add(null);

            // After padding, list[i] exists for every card. Only null entries are resolved, so
            // entries already set stay as they are.
            for (int i = 0; i < mgr.bagSlotImages.Count; i++)
            {
                GameObject slot = mgr.bagSlotImages[i];
                if (slot == null) continue;

                var hotkey = list[i];
                if (hotkey == null)
                {
                    hotkey = FindHotkeyText(slot, template, templateHotkey);
                    list[i] = hotkey;
                }

                // Extra cards inherit the texts of the slot they were cloned from; clear all but the hotkey text.
                if (_origImgCount > 0 && i >= _origImgCount) ClearExtraTexts(slot, hotkey);
            }

            HideHotkeys(mgr);
        }

        internal static void HideHotkeys(ItemManager mgr)
        {
            var list = mgr?.bagSlotHotkeyTexts;
            if (list == null) return;
            // Always hide the hotkey texts and clear any text written into them.
            for (int i = 0; i < list.Count; i++)
            {
                TextMeshProUGUI tmp = list[i];
                if (tmp == null) continue;
                // Writes only on change, since this runs every frame from the Update postfix.
                if (!string.IsNullOrEmpty(tmp.text)) tmp.text = string.Empty;
                if (tmp.gameObject.activeSelf) tmp.gameObject.SetActive(false);
            }
        }

        private static TextMeshProUGUI FindHotkeyText(GameObject slot, GameObject template, TextMeshProUGUI templateHotkey)
        {
            if (slot == null) return null;

            var texts = slot.GetComponentsInChildren<TextMeshProUGUI>(true);
            if (texts == null || texts.Length == 0) return null;

            if (templateHotkey == null || template == null) return texts[0];

            var srcTexts = template.GetComponentsInChildren<TextMeshProUGUI>(true);
            if (srcTexts == null) return texts[0];

            int srcIdx = -1;
            for (int s = 0; s < srcTexts.Length; s++)
            {
                if (srcTexts[s] == templateHotkey) { srcIdx = s; break; }
            }

            // Instantiate copies the child hierarchy, so the template's hotkey text and its
            // counterpart in the clone share an index among the TextMeshPro children. Without a
            // match the first text is used.
            if (srcIdx >= 0 && srcIdx < texts.Length) return texts[srcIdx];
            return texts[0];
        }

        private static void ClearExtraTexts(GameObject slot, TextMeshProUGUI keep)
        {
            if (slot == null) return;
            var texts = slot.GetComponentsInChildren<TextMeshProUGUI>(true);
            if (texts == null) return;
            for (int k = 0; k < texts.Length; k++)
            {
                TextMeshProUGUI tmp = texts[k];
                if (tmp == null) continue;
                if (tmp == keep) continue;
                tmp.text = string.Empty;
            }
        }

        // ---------------------------------------------------------------- layout math

        /// <summary>
        /// Slot index -> grid cell on the LEFT line (index 0 = the held item, grows left).
        /// </summary>
        private static (int row, int col) IndexRowCol(int slotIndex)
        {
            // Slot index 0 is the held item, matching PlaceSlots' position = i + 1 for bag index
            // i. With PerRow() = 5, index 7 gives row 1, col 2.
            int perRow = PerRow();
            return (slotIndex / perRow, slotIndex % perRow);
        }

        /// <summary>
        /// Upward shift for a panel placed above the slot rows: the world-space span between the
        /// lowest and highest active card plus that card's top extent above its pivot, both
        /// converted into the panel parent's space. Returns 0 when there is only one row.
        /// </summary>
        internal static float PromptLift(ItemManager mgr, RectTransform panel)
        {
            if (mgr == null || mgr.bagSlotImages == null || mgr.bagSlotImages.Count == 0 || panel == null)
                return 0f;

            // Lowest active card, found in WORLD space so clone and real slots compare directly.
            RectTransform lowestSlot = null;
            float lowestY = float.MaxValue, highestY = float.MinValue;
            for (int i = 0; i < mgr.bagSlotImages.Count; i++)
            {
                GameObject s = mgr.bagSlotImages[i];
                if (s == null || !s.activeInHierarchy) continue;
                RectTransform r = s.GetComponent<RectTransform>();
                if (r == null) continue;
                float wy = r.position.y;   // world Y of the card's pivot
                if (wy < lowestY) { lowestY = wy; lowestSlot = r; }
                if (wy > highestY) highestY = wy;
            }
            // lowestY ends as the lowest pivot Y, with lowestSlot as that card, and highestY as the
            // highest. A span under 1 means every active card shares one row, or none is active.
            float rowSpan = highestY - lowestY;
            if (lowestSlot == null || rowSpan < 1f) return 0f;

            Transform pl = panel.parent != null ? panel.parent : panel;

            // Height of the row span in the panel parent's space.
            float spanHeight = Mathf.Abs(pl.InverseTransformVector(new Vector3(0f, rowSpan, 0f)).y);

            // Card extent above its pivot, in the panel parent's space.
            Vector3 top = lowestSlot.TransformPoint(new Vector3(0f, lowestSlot.rect.yMax, 0f));
            float cardTopExtent = Mathf.Abs(pl.InverseTransformVector(top - lowestSlot.position).y);

            // Example: pivots at world Y 100 and 225 give a span of 125. With unit scale and a
            // card yMax of 50, the lift is 175.
            return spanHeight + cardTopExtent;
        }

        /// <summary>Slot grid step (x along the line, y per row); falls back to the indicator move value or 125.</summary>
        internal static Vector2 Step(ItemManager mgr)
        {
            // The cached step is used only when the x step is non-zero and the y step is positive.
            if (Mathf.Abs(_slotDx) > 0.01f && _slotDy > 0.01f) return new Vector2(_slotDx, _slotDy);
            RememberOrig(mgr);
            if (Mathf.Abs(_slotDx) > 0.01f && _slotDy > 0.01f) return new Vector2(_slotDx, _slotDy);
            // As a last resort, indicatorMoveValue becomes the x step, or -125 when its size is
            // under 1. The row step takes the same magnitude.
            float dx = mgr != null ? mgr.indicatorMoveValue : -125f;
            if (Mathf.Abs(dx) < 1f) dx = -125f;
            return new Vector2(dx, Mathf.Abs(dx));
        }

        private static void RememberOrig(ItemManager mgr)
        {
            // The snapshot is taken once per manager; PlaceSlots and RefreshIndicator clear
            // _origPos when the manager changes.
            if (_origPos != null || mgr == null || mgr.bagSlotImages == null || mgr.bagSlotImages.Count == 0) return;

            // Snapshot ONLY the real pre-expansion cards, never our clones. Matches PlaceSlots.
            int n = _origImgCount > 0 ? Mathf.Min(_origImgCount, mgr.bagSlotImages.Count) : mgr.bagSlotImages.Count;
            if (n < 1) return;
            _origN = n;
            _origPos = new Vector2[n];
            RectTransform parentRt = null;
            for (int i = 0; i < n; i++)
            {
                RectTransform r = mgr.bagSlotImages[i] != null ? mgr.bagSlotImages[i].GetComponent<RectTransform>() : null;
                _origPos[i] = r != null ? r.anchoredPosition : Vector2.zero;
                if (r != null && parentRt == null) parentRt = r.parent as RectTransform;
            }

            _rowY = _origPos[0].y;
            // The cell is the median horizontal gap between the real cards; for example, x = -250,
            // -125, 0 gives 125. With fewer than two distinct x values it falls back to the size
            // of indicatorMoveValue, then to 125.
            float cell = MedianGapX(_origPos);
            if (cell < 1f) cell = Mathf.Abs(mgr.indicatorMoveValue);
            if (cell < 1f) cell = 125f;
            _heldPos = HeldAnchored(mgr, parentRt, _origPos, cell);
            // The negative x step makes clones grow leftward from the held item. Rows step up by
            // the same cell size.
            _slotDx = -cell;
            _slotDy = cell;            // rows step by the same cell size
        }

        /// <summary>
        /// Position of the held item in the slot holder's anchored space. Without a held item
        /// image the seed is one cell right of the rightmost card. When the held item lives under
        /// a different parent, its world position is projected into the slot holder.
        /// </summary>
        private static Vector2 HeldAnchored(ItemManager mgr, RectTransform slotParent, Vector2[] orig, float cell)
        {
            float maxX = orig[0].x;
            for (int i = 1; i < orig.Length; i++) if (orig[i].x > maxX) maxX = orig[i].x;
            // The seed sits one cell right of the rightmost real card, at the first card's Y. It
            // is used when there is no held item image or slot parent.
            Vector2 seed = new Vector2(maxX + cell, _rowY);
            if (mgr == null || mgr.baseItemImage == null || slotParent == null) return seed;

            RectTransform hrt = mgr.baseItemImage.rectTransform;
            if (hrt == null) return seed;
            // Under the same parent, the anchored position is already in the slot holder's space.
            if (hrt.parent == slotParent) return hrt.anchoredPosition;

            Vector3 local = slotParent.InverseTransformPoint(hrt.position);
            return new Vector2(local.x, local.y);
        }

        private static float MedianGapX(Vector2[] pts)
        {
            if (pts == null || pts.Length < 2) return 0f;
            float[] v = new float[pts.Length];
            for (int i = 0; i < pts.Length; i++) v[i] = pts[i].x;
            for (int i = 1; i < v.Length; i++)
            {
                float key = v[i];
                int j = i - 1;
                while (j >= 0 && v[j] > key) { v[j + 1] = v[j]; j--; }
                v[j + 1] = key;
            }
            float[] deltas = new float[v.Length - 1];
            int count = 0;
            for (int k = 0; k < v.Length - 1; k++)
            {
                float gap = v[k + 1] - v[k];
                // Gaps of 1 or less are ignored, so cards sharing an x do not shrink the cell to
                // zero.
                if (gap > 1f) deltas[count++] = gap;
            }
            if (count == 0) return 0f;
            for (int i = 1; i < count; i++)
            {
                float key = deltas[i];
                int j = i - 1;
                while (j >= 0 && deltas[j] > key) { deltas[j + 1] = deltas[j]; j--; }
                deltas[j + 1] = key;
            }
            // With an even gap count this picks the upper middle: gaps {100, 150} give 150.
            return deltas[count / 2];
        }

        // ---------------------------------------------------------------- skip the layout groups

        private static void SkipLayout(GameObject slot)
        {
            if (slot == null) return;
            LayoutElement le = slot.GetComponent<LayoutElement>();
            if (le == null) le = slot.AddComponent<LayoutElement>();
            le.ignoreLayout = true;   // HorizontalLayoutGroup recenters every child after our write
        }

        /// <summary>
        /// Disable every layout group from <paramref name="start"/> up through its parents, so
        /// none of them can move the cards off the line.
        /// </summary>
        private static void KillLayouts(Transform start)
        {
            for (Transform t = start; t != null; t = t.parent)
            {
                LayoutGroup lg = t.GetComponent<LayoutGroup>();
                if (lg != null) lg.enabled = false;
            }
        }

        private static void HookLateUpdate(ItemManager mgr, Transform parent)
        {
            if (mgr == null || parent == null) return;
            // There is one BagHudFix per slot parent; repeated calls only retarget its manager.
            BagHudFix fix = parent.GetComponent<BagHudFix>();
            if (fix == null) fix = parent.gameObject.AddComponent<BagHudFix>();
            fix.mgr = mgr;
        }

        private static ItemManager _indMgr = null;
        private static float _indBaseY = 0f;
        private static bool _gotBaseY = false;
        private static ItemManager _colorMgr = null;
        private static Color _indBaseColor = default;

        private static int _origImgCount = 0;      // # real vanilla cards before any clone was added
        private static Vector2[] _origPos = null;   // positions of the real cards captured in RememberOrig
        private static int _origN = 0;             // entries captured in _origPos
        private static float _slotDx = 0f;          // slot step along the line
        private static float _slotDy = 0f;          // slot step between rows
        private static Vector2 _heldPos = Vector2.zero; // held item position in the slot holder
        private static float _rowY = 0f;             // Y of the first real card
    }

    /// <summary>
    /// Runs BagPatch.PlaceSlots, RefreshIndicator and HeldItemPanelsPatch.Apply in Unity's
    /// LateUpdate, so other updates during the frame cannot leave the cards or the arrow out of place.
    /// </summary>
    internal class BagHudFix : MonoBehaviour
    {
        internal ItemManager mgr;

        /// <summary>
        /// Il2CppInterop wraps the native object of an injected MonoBehaviour through this IntPtr
        /// constructor.
        /// </summary>
        public BagHudFix(System.IntPtr ptr) : base(ptr) { }

        private void LateUpdate()
        {
            if (mgr == null) return;
            // PlaceSlots runs first so the arrow aligns to the card positions written this frame.
            BagPatch.PlaceSlots(mgr);
            BagPatch.RefreshIndicator(mgr);
            HeldItemPanelsPatch.Apply(mgr);
        }
    }

    // --- vanilla bag/slot entry points: hook InitItemManager / HandleBagSlots / SwitchSlot / Update
    //     and the save loader, and run the idempotent EnsureSlots/PlaceSlots steps from there. ---

    /// <summary>Vanilla InitItemManager builds the bag cards. Place every card.</summary>
    [HarmonyPatch(typeof(ItemManager), nameof(ItemManager.InitItemManager))]
    internal static class ItemManagerInitPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ItemManager __instance)
        {
            BagPatch.PlaceSlots(__instance);
            BagPatch.RefreshIndicator(__instance);
            BagPatch.HideHotkeys(__instance);
        }
    }

    /// <summary>HandleBagSlots receives the bag capacity; swap in the configured one.</summary>
    [HarmonyPatch(typeof(ItemManager), nameof(ItemManager.HandleBagSlots))]
    internal static class ItemManagerHandleBagSlotsPatch
    {
        [HarmonyPrefix]
        private static void Prefix(ItemManager __instance, ref int count)
        {
            // count here is the number of bag cards, excluding the held item, as returned by
            // ResolveCapacity.
            count = BagPatch.ResolveCapacity(count);
            // Create the missing clone cards BEFORE vanilla runs, so every bagSlotImages[i] exists.
            BagPatch.EnsureSlots(__instance, count);
        }

        [HarmonyPostfix]
        private static void Postfix(ItemManager __instance)
        {
            BagPatch.HideHotkeys(__instance);
            BagPatch.PlaceSlots(__instance);
            BagPatch.RefreshIndicator(__instance);
        }
    }

    /// <summary>
    /// UpdateBagSlotHotkeyTexts fills every slot hotkey text. Clear them right after vanilla.
    /// </summary>
    [HarmonyPatch(typeof(ItemManager), nameof(ItemManager.UpdateBagSlotHotkeyTexts))]
    internal static class ItemManagerUpdateBagSlotHotkeyTextsPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ItemManager __instance)
        {
            BagPatch.HideHotkeys(__instance);
        }
    }

    [HarmonyPatch(typeof(ItemManager), nameof(ItemManager.RefreshBagSlotHotkeyTexts))]
    internal static class ItemManagerRefreshBagSlotHotkeyTextsPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ItemManager __instance)
        {
            BagPatch.HideHotkeys(__instance);
        }
    }

    /// <summary>Re-apply the configured capacity after the player's item manager is loaded from a save.</summary>
    [HarmonyPatch(typeof(TestSave), nameof(TestSave.LoadItemManager))]
    internal static class TestSaveLoadItemManagerPatch
    {
        [HarmonyPostfix]
        private static void Postfix(TestSave __instance)
        {
            var player = __instance?.player;
            if (player == null) return;
            var helper = player.GetComponent<PlayerSaveHelper>();
            var im = helper != null ? helper.itemManager : null;
            if (im == null || im.currentBag == null) return;

            // Order matters here. Cards must exist before RefreshSlots shows them. bagSlots must
            // be resized before RefreshSlots and SyncHeldItem read it. The clamped selection must
            // be set before the held item and the arrow follow it.
            int cap = BagPatch.ResolveCapacity(im.currentBag.slotCapacity);
            BagPatch.EnsureSlots(im, cap);
            BagPatch.ResizeBagData(im, cap);
            BagPatch.RefreshSlots(im, cap);
            BagPatch.SyncHeldItem(im);
            BagPatch.PlaceSlots(im);
            BagPatch.RefreshIndicator(im);
            BagPatch.HideHotkeys(im);
        }
    }

    [HarmonyPatch(typeof(ItemManager), nameof(ItemManager.SwitchSlot))]
    internal static class ItemManagerSwitchSlotPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ItemManager __instance)
        {
            BagPatch.RefreshIndicator(__instance);
        }
    }

    [HarmonyPatch(typeof(ItemManager), nameof(ItemManager.SwitchToSlot))]
    internal static class ItemManagerSwitchToSlotPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ItemManager __instance)
        {
            BagPatch.RefreshIndicator(__instance);
        }
    }

    [HarmonyPatch(typeof(ItemManager), nameof(ItemManager.Update))]
    internal static class ItemManagerUpdatePatch
    {
        // Re-running the idempotent slot layout and indicator math every frame keeps the
        // left-line positions and the arrow target stable while ItemManager remains alive.
        [HarmonyPostfix]
        private static void Postfix(ItemManager __instance)
        {
            BagPatch.PlaceSlots(__instance);
            BagPatch.RefreshIndicator(__instance);
            BagPatch.HideHotkeys(__instance);
        }
    }
}
