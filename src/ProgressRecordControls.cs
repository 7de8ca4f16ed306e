/*
 * Harmony patches that attach a ProgressRecordPanel to the checklist section on each page refresh.
 * They route its input, default focus and change animation through that panel, and when no panel
 * is attached, all three run unchanged.
 */
using System.Collections;
using System.Reflection;
using HarmonyLib;
using ShinyShoe;
using ShinyShoe.SyncData;

namespace mt2_custom_clan_ui_fixes.Plugin;

[HarmonyPatch]
internal static class ProgressRecordControls {
    [HarmonyPatch(typeof(CompendiumSectionChecklist), nameof(CompendiumSectionChecklist.RefreshPage)), HarmonyPostfix]
    private static void Refresh(CompendiumSectionChecklist __instance) {
        if (!LogbookProgressGrid.Enabled || !LogbookProgressGrid.WidenSections) return;
        var panel = __instance.GetComponent<ProgressRecordPanel>() ?? __instance.gameObject.AddComponent<ProgressRecordPanel>();
        // The save manager is read from a private field by reflection and is null when that field
        // is missing or holds another type.
        panel.Save = SaveField?.GetValue(__instance) as SaveManager;
        panel.Refresh();
    }

    [HarmonyPatch(typeof(CompendiumSectionChecklist), "ApplyScreenInput"), HarmonyPrefix]
    private static bool Input(CompendiumSectionChecklist __instance, CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID, ref bool __result) {
        var panel = __instance.GetComponent<ProgressRecordPanel>();
        // Returning false skips the original method, and setting __result to true reports the
        // input as handled.
        if (panel != null && panel.TryInput(mapping, triggeredUI, triggeredMappingID)) { __result = true; return false; }
        return true;
    }

    [HarmonyPatch(typeof(CompendiumSectionChecklist), nameof(CompendiumSectionChecklist.GetDefaultGameUISelectable)), HarmonyPostfix]
    private static void Focus(CompendiumSectionChecklist __instance, ref IGameUIComponent __result) {
        // The panel supplies its default control only when the original found nothing to focus.
        if (__result == null) __result = __instance.GetComponent<ProgressRecordPanel>()?.DefaultControl();
    }

    [HarmonyPatch(typeof(CompendiumSectionChecklist), "AnimateChangesCoroutine"), HarmonyPostfix]
    private static void Animate(CompendiumSectionChecklist __instance, ref IEnumerator __result) {
        // Replaces the coroutine with the panel's DuringAnimation, which receives the original
        // one.
        var panel = __instance.GetComponent<ProgressRecordPanel>(); if (panel != null) __result = panel.DuringAnimation(__result);
    }
    private static readonly FieldInfo SaveField = AccessTools.Field(typeof(CompendiumSection), "saveManager");
}
