/*
 * Pure sizing and selection rules for the progress layout: which of two layouts is active, where
 * flags start, which flags pass the filter, and how large a grid fits.
 */
using System;

namespace mt2_custom_clan_ui_fixes.Plugin;

internal static class ProgressLayoutPolicy {
    internal static T? ActiveLayout<T>(T? full, T? starting, Func<T, bool> active) where T : class => full != null && active(full) ? full : starting != null && active(starting) ? starting : null;
    internal static bool CanBalance(bool firstRowActive, bool secondRowActive) => firstRowActive && secondRowActive;
    internal static float FlagsLeft(float portraitRight, float detailsRight, float extraOffset)
        => Math.Max(portraitRight, detailsRight) + 24f + Math.Max(0f, extraOffset);
    /// <summary>
    /// Filter 1 keeps only flags with no result (the -1 from Arrange), 0 keeps all of them, and any
    /// other value keeps results below the target rank.
    /// </summary>
    internal static bool Matches(int bestRank, int filter, int targetRank) => filter switch { 1 => bestRank < 0, 0 => true, _ => bestRank < targetRank };
    /// <summary>
    /// Tries scales from 1 down to 0.7 in steps of 0.05, each with full, half and no spacing, with
    /// rows capped at three. It returns the first grid that holds every item, or else the largest
    /// one found. Example: 10 items of 68 by 84 in a 300 by 200 area with spacing 8 first fit at
    /// scale 0.85 with no spacing, as 5 columns by 2 rows.
    /// </summary>
    internal static (int Columns, int Rows, float Scale, float Spacing) Fit(int count, float width, float height, float itemWidth, float itemHeight, float spacing) {
        if (count <= 0 || width <= 0 || height <= 0 || itemWidth <= 0 || itemHeight <= 0) return (0, 0, 1, 0);
        spacing = Math.Max(0, spacing);
        var best = (Columns: 0, Rows: 0, Scale: 1f, Spacing: 0f);
        for (int step = 0; step <= 6; step++) {
            float scale = 1f - step * .05f;
            for (int sep = 0; sep <= 2; sep++) {
                float currentSpacing = spacing * (2 - sep) / 2;
                int columns = (int)Math.Floor((width + currentSpacing) / (itemWidth * scale + currentSpacing));
                int rows = (int)Math.Floor((height + currentSpacing) / (itemHeight * scale + currentSpacing));
                if (columns <= 0 || rows <= 0) continue;
                rows = Math.Min(3, rows);
                columns = Math.Min(count, columns);
                if (columns * rows >= count) return (columns, rows, scale, currentSpacing);
                if (columns * rows > best.Columns * best.Rows) best = (columns, rows, scale, currentSpacing);
            }
        }
        return best;
    }
    internal static float StableWidth(float original, float measured) => original > 1f ? original : measured;
}
