/*
 * Supplies the built-in translation table for one language code. Each call builds a fresh
 * dictionary, filled for "zh", "zh-TW", "en" and "ja" with the same eleven keys. Six are plugin.*
 * strings for plugin text and five are config.* descriptions that ConfigManager attaches to its
 * entries. Any other code, null included, matches no case and yields an empty dictionary, which
 * LocalizationManager skips so that language falls back to English.
 */
using System.Collections.Generic;

namespace BigBag.Localization
{
    /// <summary>
    /// 本地化辅助类：提供默认翻译数据
    /// </summary>
    public static class LocalizationHelper
    {
        /// <summary>
        /// 获取默认翻译数据
        /// </summary>
        /// <param name="language">语言代码</param>
        /// <returns>翻译字典</returns>
        public static Dictionary<string, string> GetDefaultTranslations(string language)
        {
            // A new dictionary per call, so a caller that changes it does not affect later calls.
            var translations = new Dictionary<string, string>();

            // Codes are compared exactly and case-sensitively, so "zh-tw" or "en-US" match
            // nothing.
            switch (language)
            {
                case "zh":
                    // Add throws on a repeated key, so each key may appear only once per language.
                    // A key left out of one case falls back to English, then Chinese, at lookup
                    // time.
                    translations.Add("plugin.initializing", "开始初始化...");
                    translations.Add("plugin.author_prefix", "作者：");
                    translations.Add("plugin.initialized", "初始化成功！");
                    translations.Add("plugin.patches_skipped", "补丁已应用，跳过...");
                    translations.Add("plugin.name", "大背包");
                    translations.Add("plugin.description", "增加三种背包的背包容量并支持调整选择框颜色。");
                    translations.Add("config.small_bag_capacity", "小型背包总槽位数量（含手持格）");
                    translations.Add("config.medium_bag_capacity", "中型背包总槽位数量（含手持格）");
                    translations.Add("config.large_bag_capacity", "大型背包总槽位数量（含手持格）");
                    // The \n splits the description over two lines; if the row limit changes, this
                    // text has to be edited by hand in each language.
                    translations.Add("config.slots_per_row", "每行最大槽位数量（含手持格）\n超出后换行，避免挡住小地图。一行最多20格");
                    translations.Add("config.bag_highlight_color", "背包高亮框颜色（留空使用游戏默认颜色，支持 #RRGGBB 或 #RRGGBBAA）");
                    break;

                // Traditional Chinese table, with the same keys as "zh" in the same order.
                case "zh-TW":
                    translations.Add("plugin.initializing", "開始初始化...");
                    translations.Add("plugin.author_prefix", "作者：");
                    translations.Add("plugin.initialized", "初始化成功！");
                    translations.Add("plugin.patches_skipped", "補丁已套用，跳過...");
                    translations.Add("plugin.name", "大背包");
                    translations.Add("plugin.description", "增加三種背包的背包容量並支援調整選擇框顏色。");
                    translations.Add("config.small_bag_capacity", "小型背包總槽位數量（含手持格）");
                    translations.Add("config.medium_bag_capacity", "中型背包總槽位數量（含手持格）");
                    translations.Add("config.large_bag_capacity", "大型背包總槽位數量（含手持格）");
                    translations.Add("config.slots_per_row", "每行最大槽位數量（含手持格）\n超出後換行，避免擋住小地圖。一行最多20格");
                    translations.Add("config.bag_highlight_color", "背包高亮框顏色（留空使用遊戲預設顏色，支援 #RRGGBB 或 #RRGGBBAA）");
                    break;

                // English is the first fallback in LocalizationManager, so a key missing from
                // another table is read from here.
                case "en":
                    translations.Add("plugin.initializing", "Initializing...");
                    // Unlike the zh and zh-TW prefixes, which end in a full-width colon, this one
                    // ends with a space, so the value can be joined straight to a name.
                    translations.Add("plugin.author_prefix", "Author: ");
                    translations.Add("plugin.initialized", "Initialized successfully!");
                    translations.Add("plugin.patches_skipped", "Patches already applied, skipping...");
                    translations.Add("plugin.name", "Big Bag");
                    translations.Add("plugin.description", "Increases the capacity of three bag types and supports adjusting the selection frame color.");
                    translations.Add("config.small_bag_capacity", "Total slots for Small Bag (including held slot)");
                    translations.Add("config.medium_bag_capacity", "Total slots for Medium Bag (including held slot)");
                    translations.Add("config.large_bag_capacity", "Total slots for Large Bag (including held slot)");
                    translations.Add("config.slots_per_row", "Max slots per row (including held slot)\nWraps to a new row so extra slots don't cover the minimap. At most 20 slots per row");
                    translations.Add("config.bag_highlight_color", "Bag highlight color (leave empty to use the game default, supports #RRGGBB or #RRGGBBAA)");
                    break;

                // Japanese table; its slots_per_row text also carries the \n line break.
                case "ja":
                    translations.Add("plugin.initializing", "初期化中...");
                    translations.Add("plugin.author_prefix", "作者: ");
                    translations.Add("plugin.initialized", "初期化に成功しました！");
                    translations.Add("plugin.patches_skipped", "パッチは適用済みです。スキップします...");
                    translations.Add("plugin.name", "ビッグバッグ");
                    translations.Add("plugin.description", "3種類のバッグ容量を増やし、選択枠の色も調整できます。");
                    translations.Add("config.small_bag_capacity", "小型バッグの総スロット数（手持ち枠を含む）");
                    translations.Add("config.medium_bag_capacity", "中型バッグの総スロット数（手持ち枠を含む）");
                    translations.Add("config.large_bag_capacity", "大型バッグの総スロット数（手持ち枠を含む）");
                    translations.Add("config.slots_per_row", "1行あたりの最大スロット数（手持ち枠を含む）\n超えた分は折り返し、ミニマップを隠さない。1行最大20スロット");
                    translations.Add("config.bag_highlight_color", "バッグのハイライト枠色（空欄でゲーム既定色、#RRGGBB または #RRGGBBAA 対応）");
                    break;
            }

            // Returned even when empty; callers tell an unsupported code by Count being zero.
            return translations;
        }
    }
}
