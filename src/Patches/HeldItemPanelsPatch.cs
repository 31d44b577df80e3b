/*
 * Raises the held-item panel and the active-event panel when the bag has more slots than a
 * threshold, so both sit above the extra rows of bag slots. Postfixes on ItemManager's init,
 * bag-slot handling, slot switching and per-frame Update all call Apply. Apply finds the two
 * RectTransforms by name under the root of the bag UI hierarchy, caches them with their original
 * anchoredPositions, and offsets them by a height derived from the row count and row spacing. The
 * cache belongs to one ItemManager instance and is cleared when a different one appears. When the
 * slot count falls back to the threshold or below, Restore writes the cached base positions back.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace BigBag.Patches
{
    /// <summary>
    /// HeldItemPanels（HandUI）：背包格子数不超过阈值时保持原位，
    /// 超过后按背包行数把 HeldItemPanels 与 ActiveEventPanel 整体上移，只改 anchoredPosition。
    /// </summary>
    internal static class HeldItemPanelsPatch
    {
        /// <summary>
        /// Identifies the manager that the cached transforms and base positions were found under.
        /// </summary>
        private static ItemManager _mgr = null;
        private static RectTransform _held = null;
        /// <summary>
        /// Captured once when the panel is found. Every offset is added to this base, so applying
        /// it on every frame never accumulates.
        /// </summary>
        private static Vector2 _heldBase = Vector2.zero;
        private static RectTransform _evt = null;
        private static Vector2 _evtBase = Vector2.zero;

        private const int RaiseThreshold = 8;

        /// <summary>
        /// A null manager is ignored. At or below the threshold only Restore runs, and no lookup
        /// happens.
        /// </summary>
        internal static void Apply(ItemManager itemManager)
        {
            if (itemManager == null) return;

            // 格子数未超过阈值 → 把它们还成原样
            if (itemManager.availableSlots <= RaiseThreshold)
            {
                Restore(itemManager);
                return;
            }

            EnsureCache(itemManager);   // 管理器变化或未缓存时重新查找
            float rowH = RowH(itemManager);
            int rows = BagRows(itemManager);
            // 多出几行就上移几行，再加半行
            int extraRows = Mathf.Max(0, rows - 1);
            // For example, if PerRow returns 10 and availableSlots is 20, BagRows gives 2 rows.
            // That means one extra row, and with a 125 spacing up is 125 + 62.5 = 187.5. A single
            // row gives 0, which puts the panels back at their base.
            float up = extraRows > 0 ? rowH * extraRows + rowH * 0.5f : 0f;

            if (_held  != null) _held.anchoredPosition  = _heldBase + new Vector2(0f, up);
            if (_evt   != null) _evt.anchoredPosition   = _evtBase + new Vector2(0f, up);
        }

        private static void Restore(ItemManager itemManager)
        {
            // Restore only touches transforms cached for this same manager. Panels that Apply
            // never moved, or that belong to another manager, are left alone.
            if (_mgr != itemManager) return;          // 没动过就不碰
            if (_held != null) _held.anchoredPosition = _heldBase;
            if (_evt  != null) _evt.anchoredPosition  = _evtBase;
        }

        private static void EnsureCache(ItemManager itemManager)
        {
            if (_mgr != itemManager) { _mgr = itemManager; _held = null; _evt = null; }   // 管理器换了（重建 UI）→ 缓存一起失效
            // Once HeldItemPanels is cached, the whole lookup is skipped. Until then it reruns on
            // every call, which includes every frame through the Update postfix.
            if (_held != null) return;

            // 从背包格子所在的根物体开始，按名递归查找 HeldItemPanels
            Transform top = Top(itemManager);
            if (top == null) return;

            Transform heldTf = FindDeep(top, "HeldItemPanels");
            if (heldTf != null)
            {
                RectTransform rt = heldTf.GetComponent<RectTransform>();
                if (rt != null) { _held = rt; _heldBase = rt.anchoredPosition; }
            }

            // ActiveEventPanel 与 HeldItemPanels 同样处理
            if (_evt == null)
            {
                Transform evtTf = FindDeep(top, "ActiveEventPanel");
                if (evtTf != null)
                {
                    RectTransform rt = evtTf.GetComponent<RectTransform>();
                    if (rt != null) { _evt = rt; _evtBase = rt.anchoredPosition; }
                }
            }
        }

        /// <summary>背包格子所在层级的根物体。</summary>
        private static Transform Top(ItemManager itemManager)
        {
            Transform anchor = null;
            // The anchor is chosen in priority order: the first bag slot image, then the indicator
            // image, then the base item image.
            if (itemManager.bagSlotImages != null && itemManager.bagSlotImages.Count > 0 && itemManager.bagSlotImages[0] != null)
                anchor = itemManager.bagSlotImages[0].transform;
            else if (itemManager.itemIndicatorImage != null)
                anchor = itemManager.itemIndicatorImage.transform;
            else if (itemManager.baseItemImage != null)
                anchor = itemManager.baseItemImage.transform;
            if (anchor == null) return null;
            Transform cur = anchor;
            while (cur.parent != null) cur = cur.parent;
            return cur;
        }

        /// <summary>在父物体的子树里按名前缀递归查找。</summary>
        private static Transform FindDeep(Transform parent, string prefix)
        {
            if (parent == null) return null;
            // Searches depth-first in child order and returns the first name that starts with the
            // prefix, so a longer name with the same beginning also matches.
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform c = parent.GetChild(i);
                if (c == null) continue;
                if (!string.IsNullOrEmpty(c.name) && c.name.StartsWith(prefix)) return c;
                Transform found = FindDeep(c, prefix);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>一行格子的纵向间距，取不到时依次退回 indicatorMoveValue 与 125。</summary>
        private static float RowH(ItemManager itemManager)
        {
            float h = BagPatch.Step(itemManager).y;
            // A spacing under 1, whether zero or negative, is treated as unusable, and the next
            // fallback is tried.
            if (h < 1f) h = Mathf.Abs(itemManager.indicatorMoveValue);
            if (h < 1f) h = 125f;
            return h;
        }

        /// <summary>背包实际铺成几行：首行最多 PerRow−1 格，其余每行 PerRow 格。</summary>
        private static int BagRows(ItemManager itemManager)
        {
            // The first slot is left out of the count. For example, with PerRow 10 and
            // availableSlots 9, slots is 8, which is within topMax 9, so the bag has one row.
            int slots = Mathf.Max(0, itemManager.availableSlots - 1);
            int perRow = BagPatch.PerRow();
            int topMax = perRow - 1;
            if (slots <= topMax) return 1;
            int below = Mathf.CeilToInt((float)(slots - topMax) / perRow);
            return 1 + Mathf.Max(0, below);
        }
    }

    /// <summary>
    /// Sets the positions as soon as the manager has initialized.
    /// </summary>
    [HarmonyPatch(typeof(ItemManager), "InitItemManager")]
    internal static class HeldItemPanelsInitPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ItemManager __instance)
        {
            HeldItemPanelsPatch.Apply(__instance);
        }
    }

    [HarmonyPatch(typeof(ItemManager), "HandleBagSlots")]
    internal static class HeldItemPanelsHandleBagSlotsPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ItemManager __instance)
        {
            HeldItemPanelsPatch.Apply(__instance);
        }
    }

    [HarmonyPatch(typeof(ItemManager), "SwitchSlot")]
    internal static class HeldItemPanelsSwitchSlotPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ItemManager __instance)
        {
            HeldItemPanelsPatch.Apply(__instance);
        }
    }

    // 兜底：每帧再应用一次
    [HarmonyPatch(typeof(ItemManager), "Update")]
    internal static class HeldItemPanelsUpdatePatch
    {
        /// <summary>
        /// Runs Apply on every frame. After the cache is filled, each call only does arithmetic and
        /// two position writes.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(ItemManager __instance)
        {
            HeldItemPanelsPatch.Apply(__instance);
        }
    }
}
