/*
 * Keeps a translation table per language and answers text lookups by key. Instance creates the
 * manager on first use and loads every supported code that LocalizationHelper fills. Each lookup
 * first rereads the game's "Lang" preference, which is an index into Unity Localization's
 * AvailableLocales. It takes that locale's code if a table exists, otherwise English. A missing
 * key then falls back to English, then Chinese, then the key itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace BigBag.Localization
{
    /// <summary>
    /// 本地化管理器 — 单例，持有所有语言的本地化字典，提供 GetLocalizedText 方法
    /// </summary>
    public class LocalizationManager
    {
        // ---- 单例 ----
        private static LocalizationManager? _instance;
        public static LocalizationManager Instance => _instance ?? (_instance = new LocalizationManager());

        // ---- 内部存储 ----
        private readonly Dictionary<string, Dictionary<string, string>> _localizations = new();
        /// <summary>
        /// Stays "zh" when the game has saved no "Lang" preference, because RefreshCurrentLocale
        /// then returns without changing it.
        /// </summary>
        private string _currentLocale = "zh";

        /// <summary>
        /// 支持的语言列表
        /// </summary>
        public static readonly string[] SupportedLanguages = new[] { "en", "tr", "fr", "es", "zh", "zh-TW", "de", "el", "pt-BR", "it", "ja", "pl", "pt-PT", "ru", "ko", "th" };

        private LocalizationManager()
        {
            Initialize();
        }

        /// <summary>
        /// 初始化所有语言的本地化字典
        /// </summary>
        public void Initialize()
        {
            // Runs before any table is loaded, so a saved preference resolves to "en" here;
            // GetLocalizedText refreshes again before every lookup.
            RefreshCurrentLocale();

            foreach (var lang in SupportedLanguages)
            {
                var translations = LocalizationHelper.GetDefaultTranslations(lang);
                if (translations != null && translations.Count > 0)
                {
                    _localizations[lang] = translations;
                }
            }
        }

        /// <summary>
        /// 根据游戏玩家偏好语言刷新当前语言
        /// </summary>
        private void RefreshCurrentLocale()
        {
            // 使用游戏的玩家偏好语言，而不是 Unity 的系统语言
            if (!PlayerPrefs.HasKey("Lang"))
                return;

            var index = PlayerPrefs.GetInt("Lang");
            var locales = LocalizationSettings.AvailableLocales;
            // A missing locale list or an index outside it leaves the previous locale in place.
            if (locales?.Locales == null || index < 0 || index >= locales.Locales.Count)
                return;

            var locale = locales.Locales[index];
            var lang = locale.Identifier.Code;

            // 如果已加载的语言字典中包含该语言，则使用；否则回退到 en
            _currentLocale = _localizations.ContainsKey(lang) ? lang : "en";
        }

        /// <summary>
        /// 获取本地化文本，支持 string.Format 参数替换
        /// </summary>
        /// <param name="key">本地化键名</param>
        /// <param name="args">格式化参数</param>
        /// <returns>本地化后的文本</returns>
        public string GetLocalizedText(string key, params object[] args)
        {
            RefreshCurrentLocale();

            if (string.IsNullOrEmpty(_currentLocale) || !_localizations.ContainsKey(_currentLocale))
            {
                _currentLocale = "en";
            }

            // 尝试从当前语言字典中获取
            if (_localizations.ContainsKey(_currentLocale) &&
                _localizations[_currentLocale].TryGetValue(key, out var text))
            {
                // string.Format runs only when arguments are given, so text looked up without
                // arguments keeps any braces as written.
                return args.Length > 0 ? string.Format(text, args) : text;
            }

            // 回退策略：en -> zh -> 返回 key
            if (_currentLocale != "en" &&
                _localizations.ContainsKey("en") &&
                _localizations["en"].TryGetValue(key, out var enText))
            {
                return args.Length > 0 ? string.Format(enText, args) : enText;
            }

            if (_localizations.ContainsKey("zh") &&
                _localizations["zh"].TryGetValue(key, out var zhText))
            {
                return args.Length > 0 ? string.Format(zhText, args) : zhText;
            }

            // 最终回退：直接返回 key
            return key;
        }
    }
}
