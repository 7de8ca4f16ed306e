/*
 * The rules the jobs rest on: the grid fit, the filter, the language reduction, and how the panel
 * counts rows and composes its status.
 */
using I2.Loc;
using mt2_custom_clan_ui_fixes.Plugin;
using ShinyShoe;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// Checks the plug-in's static rules and one panel without any page: Fit with 68 × 84 flags and a
/// spacing of 8, Matches for each filter, text lookup by language code, and a ProgressRecordPanel
/// attached to a bare layout whose buttons are clicked and whose rows are counted before its status
/// is read.
/// </summary>
public sealed class RuleTests
{
    [Theory]
    [InlineData(10, 300, 200, 5, 2, .85f, 0)] // the example of Fit's doc comment
    [InlineData(3, 30, 30, 0, 0, 1, 0)] // no grid fits
    [InlineData(20, 100, 1000, 2, 3, .7f, 4)] // rows capped at three, and the largest grid found
    public void FitTakesTheFirstGridThatHoldsAllElseTheLargest(int count, float width, float height, int columns, int rows, float scale, float spacing)
    {
        (int Columns, int Rows, float Scale, float Spacing) fit = ProgressLayoutPolicy.Fit(count, width, height, 68, 84, 8);
        Assert.Equal((columns, rows, spacing), (fit.Columns, fit.Rows, fit.Spacing));
        // Scale is compared to three places to allow for float error.
        Assert.Equal(scale, fit.Scale, 3);
    }

    /// <summary>
    /// Filter 0 keeps every rank, 1 keeps only -1, and 2 keeps ranks below the target: 4 &lt; 5 is
    /// kept, 5 is not.
    /// </summary>
    [Theory]
    [InlineData(-1, 0, 10, true)]
    [InlineData(10, 0, 10, true)]
    [InlineData(-1, 1, 10, true)]
    [InlineData(0, 1, 10, false)]
    [InlineData(4, 2, 5, true)]
    [InlineData(5, 2, 5, false)]
    public void MatchesKeepsWhatEachFilterAsksFor(int bestRank, int filter, int targetRank, bool kept)
        => Assert.Equal(kept, ProgressLayoutPolicy.Matches(bestRank, filter, targetRank));

    [Theory]
    [InlineData("zh_TW", "複製診斷資訊")]
    [InlineData("zh-Hant", "複製診斷資訊")]
    [InlineData("pt-BR", "Copiar diagnóstico")]
    [InlineData("tr", "Copy diagnostics")]
    [InlineData(null, "Copy diagnostics")]
    public void TextReducesTheLanguageCode(string? code, string copy)
    {
        // The language is process-wide, so finally restores it; null and "tr" both fall back to
        // English.
        LocalizationManager.CurrentLanguageCode = code;
        try { Assert.Equal(copy, ProgressRecordText.Get(1)); }
        finally { LocalizationManager.CurrentLanguageCode = "en"; }
    }

    [Theory]
    [InlineData(2, 5, 8, false, "Completed 12/20 · C5 · 2/3")]
    [InlineData(2, 5, 0, false, "No matches · Completed 12/20 · C5 · 2/3")]
    [InlineData(2, 5, 0, true, "No room for flags · No matches · Completed 12/20 · C5 · 2/3")]
    [InlineData(1, 0, 2, false, "Completed 18/20 · 2/3")]
    public void StatusCountsEachRowOnceAgainstTheGoalWithNoticesInFront(int filterClicks, int rankClicks, int shown, bool cannotFit, string status)
    {
        var panel = new GameObject("Panel").AddComponent<ProgressRecordPanel>();
        var layout = (RectTransform)new GameObject("Layout", typeof(RectTransform)).transform;
        panel.Attach(layout, new GameObject("Font source", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>(), 0);
        GameUISelectableButton[] buttons = layout.GetComponentsInChildren<GameUISelectableButton>(true);
        void Click(int button, int times)
        {
            for (int click = 0; click < times; click++) { buttons[button].onClick.Invoke(); Engine.RunFrame(1 / 60f); }
        }
        // Two filter clicks select below-target and five rank clicks set C5; with one click the
        // filter is Missing, which shows no goal.
        Click(0, filterClicks);
        Click(1, rankClicks);
        // 12 results at C5 or above, 6 below it and 2 never won, from one row reported twice.
        int[] results = { 5, 6, 7, 8, 9, 10, 5, 6, 7, 8, 9, 10, 0, 1, 2, 3, 4, 4, -1, -1 };
        var row = new GameObject("Row").AddComponent<ClanChecklistSection>();
        panel.BeginMeasure();
        panel.Count(row, results, shown, 3, cannotFit);
        // The duplicate report of the same row leaves the totals at 20, not 40.
        panel.Count(row, results, shown, 3, cannotFit);
        // Button 3 is the Next button, moving from page 1 to page 2 of the 3 pages passed to
        // Count.
        Click(3, 1);
        TMP_Text[] texts = layout.GetComponentsInChildren<TMP_Text>(true);
        Assert.Equal(status, texts[0].text);
        // With no save the locked-allies hint stays hidden.
        Assert.False(texts[1].gameObject.activeSelf);
        Object.Destroy(panel.gameObject);
    }
}
