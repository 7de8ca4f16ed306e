/*
 * Places each clan row's victory flags by hand in a grid of at most three scaled rows between
 * given left and right edges. It pages the flags when they overflow and shows only those that pass
 * the panel's filter. Arrange measures the flags, gets a grid from ProgressLayoutPolicy.Fit,
 * reports counts to the panel, hides every flag and then places the current batch. Restore puts
 * back the scale, position and canvas-group values saved when each flag was first seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using ShinyShoe;
using UnityEngine;
using UnityEngine.UI;

namespace mt2_custom_clan_ui_fixes.Plugin;

public sealed class ProgressFlagLayout : MonoBehaviour {
    /// <summary>
    /// Each entry is captured once per flag transform, so Arrange can run many times without
    /// compounding scale, and Restore always returns to the first-seen state.
    /// </summary>
    private readonly Dictionary<RectTransform, Flag> flags = new();
    private readonly List<LayoutGroup> disabled = new();
    internal void Restore() {
        foreach (Flag flag in flags.Values) if (flag.Rect != null) { flag.Rect.localScale = flag.Scale; flag.Rect.localPosition = flag.Position; flag.Show(true); }
        flags.Clear();
        foreach (LayoutGroup group in disabled) if (group != null) group.enabled = true;
        disabled.Clear();
    }
    private void OnDestroy() => Restore();
    internal void Arrange(ClanChecklistSection row, RectTransform section, Transform container, float left, float right, ProgressRecordPanel panel) {
        SubclanVictoryItem[] items = container.GetComponentsInChildren<SubclanVictoryItem>().Where(item => item.data != null && item.transform is RectTransform).ToArray();
        if (items.Length == 0) return;
        // A flag's result is the highest ascension level among its non-null covenant levels, or -1
        // when there are none.
        int[] results = items.Select(entry => entry.data.covenantLevels.Where(level => level != null).Select(level => level.highestAscensionLevel).DefaultIfEmpty(-1).Max()).ToArray();
        int[] visible = Enumerable.Range(0, items.Length).Where(index => ProgressLayoutPolicy.Matches(results[index], panel.Filter, panel.Rank)).ToArray();
        float itemWidth = 1f, itemHeight = 1f;
        foreach (SubclanVictoryItem item in items) {
            RectTransform rect = (RectTransform)item.transform;
            if (!flags.TryGetValue(rect, out Flag flag)) flags.Add(rect, flag = new Flag(rect));
            Transform parent = rect.parent;
            // The saved original scale is used, not the current one, so a flag shrunk by an
            // earlier Arrange is not measured smaller again. The vector passes through world space
            // into the section's local space, and the largest flag sets the cell size for all.
            float width = section.InverseTransformVector(parent.TransformVector(Vector3.right * rect.rect.width * flag.Scale.x)).magnitude;
            float height = section.InverseTransformVector(parent.TransformVector(Vector3.up * rect.rect.height * flag.Scale.y)).magnitude;
            itemWidth = Math.Max(itemWidth, width > 1f ? width : 68f);
            itemHeight = Math.Max(itemHeight, height > 1f ? height : 84f);
        }
        float availableWidth = Math.Max(0, right - left), availableHeight = Math.Max(0, section.rect.height - 12f);
        (int Columns, int Rows, float Scale, float Spacing) fit = ProgressLayoutPolicy.Fit(visible.Length, availableWidth, availableHeight, itemWidth, itemHeight, LogbookProgressGrid.FlagSpacing);
        int capacity = fit.Columns * fit.Rows;
        // Example: 10 visible flags in a 4 by 2 grid give capacity 8 and (10 + 7) / 8 = 2 batches.
        // With no fitting grid there is one batch, and the last argument tells the panel that
        // flags exist but none fit.
        int batches = capacity == 0 ? 1 : Math.Max(1, (visible.Length + capacity - 1) / capacity);
        panel.Count(row, results, visible.Length, batches, visible.Length != 0 && capacity == 0);
        // Only enabled horizontal groups directly under the container are switched off, so they
        // stop moving the flags placed below; each one is remembered for Restore.
        foreach (HorizontalLayoutGroup group in container.GetComponentsInChildren<HorizontalLayoutGroup>()) if (group.enabled && group.transform.parent == container) { disabled.Add(group); group.enabled = false; }
        // Hiding goes through the canvas group, so the flags stay active and later
        // GetComponentsInChildren calls still find them.
        foreach (SubclanVictoryItem item in items) flags[(RectTransform)item.transform].Show(false);
        if (capacity == 0 || panel.Batch >= batches) return;
        int start = panel.Batch * capacity;
        int count = Math.Min(visible.Length - start, capacity);
        int rows = count == 0 ? 0 : (count + fit.Columns - 1) / fit.Columns;
        float rowHeight = itemHeight * fit.Scale;
        // The rows are centred vertically on the section. In batch 1 of the example, start is 8,
        // count is 2, and (2 + 3) / 4 gives 1 row.
        float top = section.rect.center.y + (rows * rowHeight + (rows - 1) * fit.Spacing) / 2f;
        for (int offset = 0; offset < count; offset++) {
            Flag flag = flags[(RectTransform)items[visible[start + offset]].transform];
            flag.Show(true);
            flag.Rect.localScale = flag.Scale * fit.Scale;
            float x = left + itemWidth * fit.Scale / 2f + (offset % fit.Columns) * (itemWidth * fit.Scale + fit.Spacing);
            float y = top - rowHeight / 2f - (offset / fit.Columns) * (rowHeight + fit.Spacing);
            Vector3 parentPoint = section.TransformPoint(new Vector3(x, y, 0f));
            Vector3 localPoint = flag.Rect.parent.InverseTransformPoint(parentPoint);
            // The rect's centre sits this scaled, rotated offset away from its pivot, and
            // subtracting it puts the flag's centre on the cell.
            Vector3 pivotOffset = flag.Rect.localRotation * Vector3.Scale(flag.Rect.rect.center, flag.Rect.localScale);
            flag.Rect.localPosition = localPoint - pivotOffset;
        }
    }
    private sealed class Flag {
        internal readonly RectTransform Rect;
        internal readonly CanvasGroup Group;
        internal readonly Vector3 Scale, Position;
        internal readonly float Alpha;
        internal readonly bool Raycasts, Interactable;
        internal Flag(RectTransform rect) {
            Rect = rect; Scale = rect.localScale; Position = rect.localPosition;
            Group = rect.GetComponent<CanvasGroup>() ?? rect.gameObject.AddComponent<CanvasGroup>();
            Alpha = Group.alpha; Raycasts = Group.blocksRaycasts; Interactable = Group.interactable;
        }
        internal void Show(bool shown) { Group.alpha = shown ? Alpha : 0f; Group.blocksRaycasts = shown && Raycasts; Group.interactable = shown && Interactable; }
    }
}

[HarmonyPatch(typeof(ClanChecklistSection), nameof(ClanChecklistSection.Set))]
internal static class ProgressFlagResetPatch {
    /// <summary>
    /// Runs before every Set, so the section's flags and layout groups are back in their saved
    /// state before it is filled again.
    /// </summary>
    private static void Prefix(ClanChecklistSection __instance) => __instance.GetComponent<ProgressFlagLayout>()?.Restore();
}

[HarmonyPatch(typeof(ClanChecklistSection), "GetDefaultGameUISelectable")]
internal static class ProgressFlagFocusPatch {
    /// <summary>
    /// Returns the first flag whose canvas group is interactable or absent, or null when all are
    /// hidden, so controller focus never lands on a hidden flag.
    /// </summary>
    private static void Postfix(ClanChecklistSection __instance, ref IGameUIComponent __result) {
        if (__instance.GetComponent<ProgressFlagLayout>() == null) return;
        foreach (SubclanVictoryItem item in __instance.GetComponentsInChildren<SubclanVictoryItem>()) {
            var group = item.GetComponent<CanvasGroup>();
            if (group != null && !group.interactable) continue;
            if (item.GetComponent<IGameUIComponent>() is { } focus) { __result = focus; return; }
        }
        __result = null;
    }
}
