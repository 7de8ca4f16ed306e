/*
 * Builds a control strip beside a logbook grid and keeps its filter, rank goal and page state in
 * step with the grid's redraws. Attach creates the controls once and moves them whenever the grid
 * changes. During each redraw, BeginMeasure resets the totals and Count adds one row at a time, so
 * the totals are fresh before UpdateLabels formats them. Mouse clicks and controller input both go
 * through Invoke, which drops repeats within a frame and anything during an animation. LateUpdate
 * runs Refresh again when the grid's size or the language changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using ShinyShoe;
using ShinyShoe.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace mt2_custom_clan_ui_fixes.Plugin;
public sealed class ProgressRecordPanel : MonoBehaviour
{
    /// <summary>
    /// Starts at -1 so that the first Attach always counts as a new page and resets Batch.
    /// </summary>
    private int clanPage = -1;
    /// <summary>
    /// Frame number of the last action that ran. It starts at -1 so the first call never matches
    /// it.
    /// </summary>
    private int lastAction = -1;
    /// <summary>
    /// Cached by UpdateLabels. LateUpdate compares it with the current code to detect a language
    /// switch.
    /// </summary>
    private string language = "";
    /// <summary>
    /// Never below 1. Count raises it to the largest page count reported by any row in the current
    /// pass.
    /// </summary>
    private int batchCount = 1;
    private readonly List<(GameUISelectableButton button, TMP_Text caption, Action action)> buttons = new();
    /// <summary>
    /// 0 shows all, 1 shows missing, 2 shows below Rank, matching the captions set in UpdateLabels.
    /// </summary>
    internal int Filter { get; private set; }
    /// <summary>
    /// Cycles through 1 to 10 and is only used as a goal when Filter is 2.
    /// </summary>
    internal int Rank { get; private set; } = 10;
    /// <summary>
    /// Zero-based page index, kept below batchCount by Refresh.
    /// </summary>
    internal int Batch { get; private set; }
    internal bool Animating { get; private set; }
    internal SaveManager Save;
    private int total, won, matches;
    private bool noRoom;
    private RectTransform toolbar, grid;
    private TMP_Text template, status, hint;
    private TooltipProviderComponent unlockTooltip;
    private float width, height;
    /// <summary>
    /// Rows already counted in this pass, so a row reported twice is added only once.
    /// </summary>
    private readonly HashSet<ClanChecklistSection> measured = new();
    internal void BeginMeasure()
    {
        batchCount = 1;
        total = won = matches = 0;
        noRoom = false;
        measured.Clear();
    }
    /// <summary>
    /// With Filter 2 and Rank 5, results {3,5,7} add 3 to total and 2 to won. With any other filter
    /// the goal is 0, so every non-negative result counts as won.
    /// </summary>
    internal void Count(ClanChecklistSection row, IReadOnlyList<int> results, int shown, int pages, bool cannotFit)
    {
        if (!measured.Add(row)) return;
        total += results.Count;
        int goal = Filter == 2 ? Rank : 0;
        won += results.Count(result => result >= goal);
        matches += shown;
        noRoom |= cannotFit;
        batchCount = Math.Max(batchCount, pages);
    }
    internal void Attach(RectTransform layout, TMP_Text source, int page)
    {
        // Moving to another grid or clan page sends paging back to the first batch.
        if (grid != layout || clanPage != page)
        {
            grid = layout;
            clanPage = page;
            Batch = 0;
        }
        // Built only once, and only when a source text exists, because Label copies its font from
        // template.
        if (toolbar == null && source != null)
        {
            template = source;
            toolbar = new GameObject("Progress Record controls", typeof(RectTransform), typeof(LayoutElement)).transform as RectTransform;
            // The parent's layout group ignores the strip, so the manual placement below holds.
            toolbar.GetComponent<LayoutElement>().ignoreLayout = true;
            status = Label(toolbar, "Progress totals", 0, 98, 350, 28);
            hint = Label(toolbar, "Locked allies hint", 0, 0, 350, 42);
            hint.raycastTarget = true;
            hint.gameObject.AddComponent<GameUISelectable>();
            unlockTooltip = hint.gameObject.AddComponent<TooltipProviderComponent>();
            // The order of these five buttons fixes the indexes that UpdateLabels and CopyFeedback
            // use. Filter cycles 0→1→2→0.
            AddButton(0, 74, 222f, () => { Filter = (Filter + 1) % 3; Batch = 0; Refresh(); });
            // Rank 10 wraps to 1, and Rank 3 becomes 4.
            AddButton(228, 74, 122f, () => { Rank = Rank % 10 + 1; Batch = 0; Refresh(); });
            AddButton(0, 46, 60, () => { Batch--; Refresh(); });
            AddButton(66, 46, 60, () => { Batch++; Refresh(); });
            AddButton(132, 46, 218, CopyReport);
        }
        if (toolbar == null) return;
        // Repositioned only on a reparent. Anchor (0,0) with pivot (1,0) puts the strip's
        // bottom-right corner 40 units left of the layout's bottom-left corner.
        if (toolbar.parent != layout)
        {
            toolbar.SetParent(layout, false);
            toolbar.anchorMin = toolbar.anchorMax = Vector2.zero;
            toolbar.pivot = new Vector2(1, 0);
            toolbar.anchoredPosition = new Vector2(-40, 0);
            toolbar.sizeDelta = new Vector2(350, 130);
            toolbar.SetAsLastSibling();
        }
    }
    internal void UpdateLabels()
    {
        // Needs all five buttons, since it indexes them directly.
        if (toolbar == null || buttons.Count != 5) return;
        language = LocalizationManager.CurrentLanguageCode ?? "";
        buttons[0].caption.text = Filter == 0 ? CardUsageText.Extra("All") : Filter == 1 ? CardUsageText.Extra("Missing") : ProgressRecordText.Get(0);
        buttons[1].caption.text = "C" + Rank;
        buttons[1].button.gameObject.SetActive(Filter == 2);
        buttons[2].caption.text = "‹";
        buttons[3].caption.text = "›";
        // The pager is hidden when everything fits in one batch. Otherwise each arrow is disabled
        // at its end.
        buttons[2].button.gameObject.SetActive(batchCount > 1);
        buttons[3].button.gameObject.SetActive(batchCount > 1);
        buttons[2].button.interactable = Batch > 0;
        buttons[3].button.interactable = Batch + 1 < batchCount;
        buttons[4].caption.text = ProgressRecordText.Get(1);
        // With won 12, total 20, Filter 2, Rank 5 and Batch 1 of 3, English gives "Completed 12/20
        // · C5 · 2/3". The no-match and no-room notices are prepended to the front.
        status.text = total > 0 ? ProgressRecordText.Get(2) + " " + won + "/" + total : "";
        if (Filter == 2 && total > 0) status.text += " · C" + Rank;
        if (Filter != 0 && matches == 0) status.text = ProgressRecordText.Get(4) + " · " + status.text;
        if (noRoom) status.text = ProgressRecordText.Get(6) + " · " + status.text;
        if (batchCount > 1) status.text += " · " + (Batch + 1) + "/" + batchCount;
        // A null Save counts as unlocked, so the hint stays hidden.
        bool locked = Save != null && !Save.GetMetagameSave().IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.Page5);
        hint.gameObject.SetActive(locked);
        if (locked)
        {
            hint.text = ProgressRecordText.Get(7);
            unlockTooltip.SetTooltipLocalized(hint.text, ProgressRecordText.Get(3), TooltipDesigner.TooltipDesignType.Custom, false);
        }
    }
    internal void Refresh()
    {
        // Skipped during an animation and while inactive. DuringAnimation refreshes once the
        // animation ends.
        if (Animating || !isActiveAndEnabled) return;
        LogbookProgressGrid.RefreshRecord(this);
        // If the redraw shrank the page count below the current batch, clamp to the last batch and
        // draw again. For example, Batch 3 with a new batchCount of 2 becomes Batch 1.
        if (Batch >= batchCount)
        {
            Batch = Math.Max(0, batchCount - 1);
            LogbookProgressGrid.RefreshRecord(this);
        }
        UpdateLabels();
    }
    private void LateUpdate()
    {
        // Differences under half a unit count as no change, which stops the controls from
        // redrawing every frame.
        if (grid == null || !grid.gameObject.activeInHierarchy || (Math.Abs(width - grid.rect.width) < .5f && Math.Abs(height - grid.rect.height) < .5f && language == (LocalizationManager.CurrentLanguageCode ?? ""))) return;
        width = grid.rect.width;
        height = grid.rect.height;
        Refresh();
    }
    // Closing the section stops its coroutines without running DuringAnimation's finally block.
    private void OnDisable() => Animating = false;
    internal IGameUIComponent DefaultControl()
    {
        return buttons.Count > 0 && buttons[0].button.isActiveAndEnabled ? buttons[0].button : null;
    }
    /// <summary>
    /// The first active, interactable button that accepts the input runs its action, and true tells
    /// the caller the input was handled.
    /// </summary>
    internal bool TryInput(CoreInputControlMapping mapping, IGameUIComponent target, InputManager.Controls control)
    {
        if (target == null || Animating) return false;
        foreach ((GameUISelectableButton button, TMP_Text _, Action action) in buttons)
        {
            if (button.isActiveAndEnabled && button.interactable && button.TryTrigger(mapping, target, control))
            {
                Invoke(action);
                return true;
            }
        }
        return false;
    }
    private void Invoke(Action action)
    {
        // A click and a controller trigger in the same frame run the action only once.
        if (Animating || lastAction == Time.frameCount) return;
        lastAction = Time.frameCount;
        action();
    }
    /// <summary>
    /// x and y are offsets from the strip's bottom-left corner. Every button is 26 high, with its
    /// caption inset 4 units on each side.
    /// </summary>
    private void AddButton(float x, float y, float w, Action action)
    {
        var go = new GameObject("Progress Record action", typeof(RectTransform), typeof(Image));
        RectTransform rect = go.transform as RectTransform;
        rect.SetParent(toolbar, false);
        SetRect(rect, x, y, w, 26);
        var button = go.AddComponent<GameUISelectableButton>();
        Image image = go.GetComponent<Image>();
        image.color = new Color(.37f, .22f, .12f);
        button.targetGraphic = image;
        button.SetNavigation(new Navigation { mode = Navigation.Mode.Automatic });
        button.onClick.AddListener(() => Invoke(action));
        TMP_Text caption = Label(rect, "Caption", 4, 0, w - 8, 26);
        caption.color = new Color(1f, .94f, .77f);
        buttons.Add((button, caption, action));
    }
    /// <summary>
    /// Shared text style for captions and notices. It auto-sizes between 12 and 19 so longer
    /// translations still fit.
    /// </summary>
    private TMP_Text Label(RectTransform parent, string name, float x, float y, float w, float h)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI));
        RectTransform rect = go.transform as RectTransform;
        rect.SetParent(parent, false);
        SetRect(rect, x, y, w, h);
        var text = go.GetComponent<TextMeshProUGUI>();
        text.font = template.font;
        text.color = new Color(.28f, .13f, .08f);
        text.alignment = TextAlignmentOptions.Midline;
        text.enableAutoSizing = true;
        text.fontSizeMin = 12;
        text.fontSizeMax = 19;
        text.raycastTarget = false;
        return text;
    }
    private static void SetRect(RectTransform rect, float x, float y, float w, float h)
    {
        // Zero anchors and a zero pivot make x and y plain bottom-left offsets from the parent.
        rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.zero;
        rect.anchoredPosition = new Vector2(x, y); rect.sizeDelta = new Vector2(w, h);
    }
    private void CopyReport()
    {
        // Without a save these become null and are reported as "unknown".
        bool? page5 = Save?.GetMetagameSave().IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.Page5);
        int? clans = Save?.GetBalanceData().GetClassDatas().Count();
        int rows = LogbookProgressGrid.RecordRows().Distinct().Count();
        GUIUtility.systemCopyBuffer = "CustomClanUIFixes 0.5.2\nMonster Train 2 " + Application.version + "\n" +
            $"Resolution: {Screen.width} × {Screen.height}\nLanguage: {language}\n" +
            "MT1 clans unlocked: " + (page5?.ToString() ?? "unknown") + "\nClans detected: " + (clans?.ToString() ?? "unknown") + "\n" +
            $"Progress Record clan rows: {rows}\nVisible page: {won}/{total} (goal C{(Filter == 2 ? Rank : 0)})\n" +
            $"Columns: {LogbookProgressGrid.Columns}, RowsPerPage: {LogbookProgressGrid.RowsPerPage}, " +
            $"Layout: {LogbookProgressGrid.Layout}, BalanceFlagRows: {LogbookProgressGrid.BalanceFlagRows}, " +
            $"FlagSpacing: {LogbookProgressGrid.FlagSpacing}, FlagOffsetX: {LogbookProgressGrid.FlagOffsetX}, " +
            $"FixMasteryMeter: {LogbookProgressGrid.FixMasteryMeter}\nFilter: {Filter}, Covenant goal: {Rank}";
        // Restarting the feedback means an earlier run cannot restore the caption partway through
        // a newer one.
        StopCoroutine("CopyFeedback");
        StartCoroutine("CopyFeedback");
    }
    private IEnumerator CopyFeedback()
    {
        buttons[4].caption.text = ProgressRecordText.Get(5);
        // Uses real time, so the caption still reverts while the game's time scale is paused.
        yield return new WaitForSecondsRealtime(1.5f);
        buttons[4].caption.text = ProgressRecordText.Get(1);
    }
    /// <summary>
    /// Wraps the grid's animation, putting each row's flag layout back first. The finally block
    /// clears Animating and refreshes even if the wrapped animation throws; OnDisable clears it
    /// when closing the section stops the animation.
    /// </summary>
    internal IEnumerator DuringAnimation(IEnumerator original)
    {
        Animating = true;
        try { foreach (var row in LogbookProgressGrid.RecordRows().Distinct()) row.GetComponent<ProgressFlagLayout>()?.Restore(); yield return original; }
        finally { Animating = false; Refresh(); }
    }
}
