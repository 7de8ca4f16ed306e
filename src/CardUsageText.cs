/*
 * Supplies the filter button's "All" and "Missing" captions in the twelve languages of
 * ProgressRecordText, with its language reduction and English fallback.
 */
using System;
using System.Collections.Generic;

namespace mt2_custom_clan_ui_fixes.Plugin;
internal static class CardUsageText
{
    /// <summary>
    /// Every array holds "All" then "Missing", in the slot order of the English keys.
    /// </summary>
    private static readonly Dictionary<string, string[]> Text = new(StringComparer.OrdinalIgnoreCase)
    {
        ["en"] = new[] { "All", "Missing" },
        ["es"] = new[] { "Todas", "Faltantes" },
        ["fr"] = new[] { "Toutes", "Manquantes" },
        ["de"] = new[] { "Alle", "Fehlend" },
        ["ru"] = new[] { "Все", "Недостающие" },
        ["pt"] = new[] { "Todas", "Faltando" },
        ["zh"] = new[] { "全部", "缺少" },
        ["zh-hant"] = new[] { "全部", "缺少" },
        ["ko"] = new[] { "전체", "미달성" },
        ["ja"] = new[] { "すべて", "未達成" },
        ["it"] = new[] { "Tutte", "Mancanti" },
        ["pl"] = new[] { "Wszystkie", "Brakujące" },
    };
    /// <summary>
    /// A key other than "All" or "Missing" throws, since the arrays are indexed directly.
    /// </summary>
    internal static string Extra(string key)
        => (Text.TryGetValue(ProgressRecordText.Language(), out var values) ? values : Text["en"])[Array.IndexOf(Text["en"], key)];
}
