/*
 * Example host: plays the mod loader's and the game's part around the plug-in, then applies each
 * action and prints what a player would see.
 * Usage: dotnet run --project example -- PAGE_FILE [ACTION ...]
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using I2.Loc;
using mt2_custom_clan_ui_fixes.Plugin;
using ShinyShoe;
using ShinyShoe.Loading;
using TMPro;
using UnityEngine;

// Exit codes: 2 when no page file is given, 1 for an unknown action, 0 after every action has run.
// The invariant culture makes float.Parse and the "0.#" formats in Print use "." on any machine.
if (args.Length == 0) { Console.Error.WriteLine("usage: PAGE_FILE [ACTION ...]"); return 2; }
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
// A button's index is its position here, so "click:next" picks button 3. Print also reads the
// captions and buttons in this order.
string[] names = { "filter", "rank", "prev", "next", "copy" };
// The loader reads the plug-in's config from the page file's folder and creates the plug-in.
Paths.ConfigPath = Path.GetDirectoryName(Path.GetFullPath(args[0]));
// The config path has to be set first, because the plug-in's base constructor reads its .cfg file
// when the component is added. Adding the component also runs Awake, which binds the settings and
// applies the patches before the page exists.
new GameObject("Mod loader").AddComponent<ProgressRecordPlugin>();
// The save: "unlocked", and one "NAME: R R ..." line per clan, "-" for a flag never won.
var save = new SaveManager();
// Blank lines and lines starting with "#" are skipped.
foreach (string line in File.ReadAllLines(args[0]).Select(line => line.Trim()).Where(line => line != "" && !line.StartsWith('#')))
{
    if (line == "unlocked") { save.GetMetagameSave().Unlock(MetagameSaveData.UnlockedFeature.Page5); continue; }
    int colon = line.IndexOf(':');
    // "Banished: 10 - 3" becomes clan "Banished" with best levels 10, -1 and 3. A line with no
    // colon gives a range ending at -1, which throws.
    save.GetBalanceData().classes.Add(new ClassData(line[..colon].Trim(), line[(colon + 1)..].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(rank => rank == "-" ? -1 : int.Parse(rank)).ToArray()));
}
var page = new GameObject("Logbook", typeof(RectTransform)).AddComponent<CompendiumSectionChecklist>();
// Initialize has to come before RefreshPage, which reads the save it stores.
page.Initialize(save);
page.RefreshPage();
// One frame lets coroutines and LateUpdate handlers run before the first print.
Frames(1);
Print("refresh");
// The page's own body returns false, so any "handled: True" printed by "pad" comes from a patch.
MethodInfo applyScreenInput = typeof(CompendiumSectionChecklist).GetMethod("ApplyScreenInput", BindingFlags.Instance | BindingFlags.NonPublic);
foreach (string action in args.Skip(1))
{
    // "size:800x450" splits into "size" and "800x450". An action with no colon gets the value "".
    string[] parts = action.Split(':', 2);
    string value = parts.Length > 1 ? parts[1] : "";
    int button = Array.IndexOf(names, value);
    switch (parts[0])
    {
        // If the button name is unknown or the strip has not exactly five buttons, the guard
        // fails. Control then falls to default, which reports an unknown action and exits with 1.
        case "click" when button >= 0 && Buttons().Length == 5:
            // A hidden or disabled button takes no click.
            if (Buttons()[button] is { isActiveAndEnabled: true, interactable: true } target) target.onClick.Invoke();
            break;
        case "pad" when button >= 0 && Buttons().Length == 5:
            Console.WriteLine("handled: " + applyScreenInput.Invoke(page, new object[] { new CoreInputControlMapping(), Buttons()[button], InputManager.Controls.Confirm }));
            break;
        case "lang": LocalizationManager.CurrentLanguageCode = value; break;
        case "size" when value.Split('x') is [var width, var height]:
            (page.fullLayout.gameObject.activeSelf ? page.fullLayout : page.startingLayout).sizeDelta = new Vector2(float.Parse(width), float.Parse(height));
            break;
        // Clan page 1 shows clans 4 to 6, since the page skips clanPage * 3.
        case "page": page.clanPage = int.Parse(value); page.RefreshPage(); break;
        case "animate":
            // The first print comes right after the coroutine's first step. The following 60
            // frames play one second of it.
            page.StartCoroutine("AnimateChangesCoroutine");
            Print("animate (playing)");
            Frames(60);
            break;
        // "wait:0.5" runs 30 frames.
        case "wait": Frames((int)Math.Round(float.Parse(value) * 60)); break;
        case "unlock": save.GetMetagameSave().Unlock(MetagameSaveData.UnlockedFeature.Page5); page.RefreshPage(); break;
        case "focus":
            IGameUIComponent focus = page.GetDefaultGameUISelectable();
            // The index is -1 when the focus is not one of the five buttons, for example a flag.
            // The object's name is printed instead.
            int index = Array.IndexOf(Buttons(), focus);
            Console.WriteLine("focus: " + (focus == null ? "none" : index >= 0 ? names[index] + " button" : ((Component)focus).gameObject.name));
            break;
        default: Console.Error.WriteLine("unknown action: " + action); return 1;
    }
    Frames(1);
    Print(action);
}
return 0;

// The engine runs frames of 1/60 s.
static void Frames(int count)
{
    // Each frame also moves the real-time clock that WaitForSecondsRealtime waits on.
    for (int frame = 0; frame < count; frame++) Engine.RunFrame(1f / 60f);
}

// Inactive buttons are included, so a hidden button keeps its slot. A count of five is how the
// host tells that the strip is present.
GameUISelectableButton[] Buttons() => page.GetComponentsInChildren<GameUISelectableButton>(true);

void Print(string title)
{
    Console.WriteLine("> " + title);
    GameUISelectableButton[] buttons = Buttons();
    if (buttons.Length == 5)
    {
        // The strip holds the status, the hint, then the five buttons with their captions.
        TMP_Text[] texts = buttons[0].transform.parent.GetComponentsInChildren<TMP_Text>(true);
        Console.WriteLine("status: " + texts[0].text);
        for (int i = 0; i < 5; i++)
            Console.WriteLine($"{names[i]}: {texts[i + 2].text} ({(buttons[i].gameObject.activeSelf ? "shown" : "hidden")}, {(buttons[i].interactable ? "enabled" : "disabled")})");
        TooltipProviderComponent tooltip = texts[1].GetComponent<TooltipProviderComponent>();
        Console.WriteLine(texts[1].gameObject.activeSelf ? $"hint: {texts[1].text} (tooltip: {tooltip.title} / {tooltip.body})" : "hint: hidden");
    }
    else Console.WriteLine("no progress record");
    foreach (ClanChecklistSection row in page.GetComponentsInChildren<ClanChecklistSection>())
    {
        // A shown flag's centre in the row's space, and its scale.
        string Flag(SubclanVictoryItem flag) => flag.GetComponent<CanvasGroup>()?.alpha == 0 ? "hidden"
            : row.transform.InverseTransformPoint(flag.transform.TransformPoint(default)) is var at ? $"({at.x:0.#}, {at.y:0.#}) x{flag.transform.localScale.x:0.##}" : "";
        Console.WriteLine(row.details.text + ": " + string.Join(", ", row.flagsContainer.GetComponentsInChildren<SubclanVictoryItem>().Select(Flag)));
    }
    // The title is the action text, so either "click:copy" or "pad:copy" prints the clipboard.
    if (title.EndsWith(":copy")) Console.WriteLine("clipboard:\n" + GUIUtility.systemCopyBuffer);
}
