/*
 * The progress record's settings, bound from the plug-in's config at start, and its redraw. Each
 * redraw attaches the panel to the page's active layout, resets its totals and arranges the flags
 * of every clan row of that layout, remembering those rows for the panel's report and animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace mt2_custom_clan_ui_fixes.Plugin;

internal static class LogbookProgressGrid {
    internal static bool Enabled = true, WidenSections = true;
    internal static float FlagSpacing = 8f, FlagOffsetX;
    /// <summary>
    /// These serve the mod's other fixes: here they are only bound and reported.
    /// </summary>
    internal static int Columns, RowsPerPage;
    internal static string Layout = "Auto";
    internal static bool BalanceFlagRows = true, FixMasteryMeter = true;
    private static ClanChecklistSection[] rows = Array.Empty<ClanChecklistSection>();
    /// <summary>
    /// The rows of the latest redraw that still exist.
    /// </summary>
    internal static IEnumerable<ClanChecklistSection> RecordRows() => rows.Where(row => row != null);
    internal static void RefreshRecord(ProgressRecordPanel panel) {
        var page = panel.GetComponent<CompendiumSectionChecklist>();
        RectTransform layout = page == null ? null : ProgressLayoutPolicy.ActiveLayout(page.fullLayout, page.startingLayout, candidate => candidate.gameObject.activeInHierarchy);
        if (layout == null) return;
        panel.Attach(layout, layout.GetComponentsInChildren<TMP_Text>().FirstOrDefault(), page.clanPage);
        panel.BeginMeasure();
        rows = layout.GetComponentsInChildren<ClanChecklistSection>();
        foreach (ClanChecklistSection row in rows) {
            var section = (RectTransform)row.transform;
            // Both edges are taken into the row's local space, where the flags are placed.
            float left = ProgressLayoutPolicy.FlagsLeft(RightEdge(section, row.portrait), RightEdge(section, (RectTransform)row.details.transform), FlagOffsetX);
            (row.GetComponent<ProgressFlagLayout>() ?? row.gameObject.AddComponent<ProgressFlagLayout>()).Arrange(row, section, row.flagsContainer, left, section.rect.xMax, panel);
        }
    }
    private static float RightEdge(RectTransform section, RectTransform part) => section.InverseTransformPoint(part.TransformPoint(new Vector3(part.rect.xMax, 0f, 0f))).x;
}
