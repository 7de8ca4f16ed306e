/*
 * The mod loader's entry point. Awake binds the settings from the plug-in's config file into
 * LogbookProgressGrid and applies every Harmony patch in this assembly.
 */
using BepInEx;
using HarmonyLib;

namespace mt2_custom_clan_ui_fixes.Plugin;

/// <summary>
/// The GUID doubles as the config file name, logbook.progress.record.cfg, which the base
/// constructor reads before Awake runs.
/// </summary>
[BepInPlugin(Guid, "Logbook progress record", "0.5.2")]
public sealed class ProgressRecordPlugin : BaseUnityPlugin {
    internal const string Guid = "logbook.progress.record";
    private void Awake() {
        const string section = "Progress Record";
        // Each Bind takes the field's current value as its default, so a key missing from the
        // [Progress Record] section leaves the field as initialised, for example Enabled true or
        // FlagSpacing 8.
        LogbookProgressGrid.Enabled = Config.Bind(section, "Enabled", LogbookProgressGrid.Enabled, "Adds the progress record to the logbook page.").Value;
        LogbookProgressGrid.WidenSections = Config.Bind(section, "WidenSections", LogbookProgressGrid.WidenSections, "Lays each clan row's flags out across the row.").Value;
        LogbookProgressGrid.Columns = Config.Bind(section, "Columns", LogbookProgressGrid.Columns, "Clan grid columns.").Value;
        LogbookProgressGrid.RowsPerPage = Config.Bind(section, "RowsPerPage", LogbookProgressGrid.RowsPerPage, "Clan grid rows per page.").Value;
        LogbookProgressGrid.Layout = Config.Bind(section, "Layout", LogbookProgressGrid.Layout, "Clan grid layout.").Value;
        LogbookProgressGrid.BalanceFlagRows = Config.Bind(section, "BalanceFlagRows", LogbookProgressGrid.BalanceFlagRows, "Balance the flag rows.").Value;
        LogbookProgressGrid.FlagSpacing = Config.Bind(section, "FlagSpacing", LogbookProgressGrid.FlagSpacing, "Largest gap between flags.").Value;
        LogbookProgressGrid.FlagOffsetX = Config.Bind(section, "FlagOffsetX", LogbookProgressGrid.FlagOffsetX, "Extra room left of the flags.").Value;
        LogbookProgressGrid.FixMasteryMeter = Config.Bind(section, "FixMasteryMeter", LogbookProgressGrid.FixMasteryMeter, "Fix the mastery meter.").Value;
        // The Harmony id is the plug-in's GUID. PatchAll applies every patch class found in this
        // assembly.
        new Harmony(Guid).PatchAll(typeof(ProgressRecordPlugin).Assembly);
    }
}
