/*
 * One test a job of the plug-in, run as the mod loader starts it (once for the run, from a config
 * file) on pages of the stand-in game, asserting what a player sees. The settings and the language
 * are process-wide, so no test runs in parallel with another.
 */
using System;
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
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Runs the plug-in end to end on checklist pages built from a fresh SaveManager. The static
/// constructor writes a config file into a temporary config path and starts the plug-in once for
/// the whole run. Each test then calls Open to fill the save, build and refresh a page and run one
/// frame, and drives it through Click, extra frames and a reflected input call. Helpers find the
/// strip's buttons, its notice texts and each row's flags by component lookup, so their indexes
/// depend on child order. Dispose destroys the page and puts the language back to "en".
/// </summary>
public sealed class JobTests : IDisposable
{
    /// <summary>
    /// Indexes into Buttons, in the child order GetComponentsInChildren returns them; Caption,
    /// Click and the interactable checks all use these.
    /// </summary>
    private const int FilterButton = 0, RankButton = 1, PrevButton = 2, NextButton = 3, CopyButton = 4;
    /// <summary>
    /// A name, then one best rank per flag, where -1 is never won: five of the six flags are won,
    /// giving "Completed 5/6" at the default goal C0.
    /// </summary>
    private static readonly ClassData Mixed = new("Mixed", 10, 7, 3, -1, 0, 5);
    /// <summary>
    /// Eighteen flags: ten won at 1 to 10, four more at 3, 2, 1 and 0 (0 still counts at goal C0),
    /// and four at -1, giving 14/18.
    /// </summary>
    private static readonly ClassData Long = new("Long", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, -1, -1, -1, 3, 2, 1, 0, -1);
    /// <summary>
    /// Both flags are at rank 10, so the Missing filter hides the whole clan.
    /// </summary>
    private static readonly ClassData Done = new("Done", 10, 10);
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets an empty save.
    /// </summary>
    private readonly SaveManager save = new();
    /// <summary>
    /// Set only by Open; Dispose assumes every test has called it.
    /// </summary>
    private CompendiumSectionChecklist page;

    static JobTests()
    {
        // Must be set before the plug-in component is added, so the plug-in reads its config from
        // this directory.
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        // Columns and Layout reappear in the copied report; the keys left out show up there at
        // their defaults.
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "logbook.progress.record.cfg"), "[Progress Record]\nColumns = 4\nLayout = Wide\n");
        new GameObject("Mod loader").AddComponent<ProgressRecordPlugin>();
    }

    public void Dispose()
    {
        // xUnit calls this after each test, so no page outlives its test to be picked up by the
        // next test's lookups.
        UnityEngine.Object.Destroy(page.gameObject);
        LocalizationManager.CurrentLanguageCode = "en";
    }

    private void Open(bool unlocked, params ClassData[] clans)
    {
        // An unlocked Page5 hides the locked-allies hint that Notice(1) shows.
        if (unlocked) save.GetMetagameSave().Unlock(MetagameSaveData.UnlockedFeature.Page5);
        save.GetBalanceData().classes.AddRange(clans);
        page = new GameObject("Logbook", typeof(RectTransform)).AddComponent<CompendiumSectionChecklist>();
        // Initialize must run before RefreshPage, because the refresh reads the save it is given.
        page.Initialize(save);
        page.RefreshPage();
        // One frame lets the strip's deferred work run, so Status is current when Open returns.
        Frame();
    }

    private static void Frame(float seconds = 1 / 60f) => Engine.RunFrame(seconds);
    private GameUISelectableButton[] Buttons => page.GetComponentsInChildren<GameUISelectableButton>(true);
    private string Caption(int button) => Buttons[button].GetComponentsInChildren<TMP_Text>(true)[0].text;
    /// <summary>
    /// The notices sit beside the buttons under the strip: index 0 is the status, index 1 is the
    /// locked-allies hint.
    /// </summary>
    private TMP_Text Notice(int index) => Buttons[0].transform.parent.GetComponentsInChildren<TMP_Text>(true)[index];
    private string Status => Notice(0).text;
    private void Click(int button)
    {
        Buttons[button].onClick.Invoke();
        // The frame after the click lets the page redraw before the test asserts.
        Frame();
    }
    /// <summary>
    /// Invokes the private ApplyScreenInput with Confirm on the target and returns whether the page
    /// handled it.
    /// </summary>
    private bool Confirm(IGameUIComponent target) => (bool)typeof(CompendiumSectionChecklist).GetMethod("ApplyScreenInput", BindingFlags.Instance | BindingFlags.NonPublic)
        .Invoke(page, new object[] { new CoreInputControlMapping(), target, InputManager.Controls.Confirm });
    private ClanChecklistSection Row(int index = 0) => page.GetComponentsInChildren<ClanChecklistSection>()[index];
    private static SubclanVictoryItem[] Flags(ClanChecklistSection row) => row.flagsContainer.GetComponentsInChildren<SubclanVictoryItem>();
    /// <summary>
    /// A flag with no CanvasGroup counts as shown, because ?. yields null and null != 0 is true.
    /// </summary>
    private static bool Shown(SubclanVictoryItem flag) => flag.GetComponent<CanvasGroup>()?.alpha != 0;
    /// <summary>
    /// Rounded to three places, so a scale of 0.9 compares exactly.
    /// </summary>
    private static float Scale(SubclanVictoryItem flag) => MathF.Round(flag.transform.localScale.x, 3);

    [Fact]
    public void StartBindsTheConfigFileAndAppliesThePatches()
    {
        Open(false, Mixed);
        Click(CopyButton);
        // Columns 4 and Layout Wide come from the config file, so the report shows the file was
        // read.
        Assert.Contains("Columns: 4, RowsPerPage: 0, Layout: Wide, BalanceFlagRows: True, FlagSpacing: 8, FlagOffsetX: 0", GUIUtility.systemCopyBuffer);
    }

    [Fact]
    public void EachRefreshKeepsOneStripBesideTheActiveLayout()
    {
        Open(false, Mixed, Long);
        page.RefreshPage();
        Frame();
        // 19/24 is Mixed's 5/6 plus Long's 14/18, on page 1 of 2.
        Assert.Equal("Completed 19/24 · 1/2", Status);
        Assert.Single(page.GetComponentsInChildren<LayoutElement>(true));
        // The strip must hang directly under the page's startingLayout after the second refresh.
        Assert.Same(page.startingLayout, Buttons[0].transform.parent.parent);
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void SwitchedOffInTheConfigThePageStaysAsDrawn(bool enabled, bool widenSections)
    {
        (LogbookProgressGrid.Enabled, LogbookProgressGrid.WidenSections) = (enabled, widenSections);
        // The settings are static, so finally restores them even if Open throws.
        try { Open(false, Mixed); }
        finally { LogbookProgressGrid.Enabled = LogbookProgressGrid.WidenSections = true; }
        Assert.Empty(Buttons);
        // x = 34 is the first flag's untouched position (see 225).
        Assert.Equal(new Vector3(34, 0, 0), Flags(Row())[0].transform.localPosition);
    }

    [Fact]
    public void FlagsFillAScaledGridFromTheDetailsToTheRowsEdge()
    {
        Open(false, Mixed);
        ClanChecklistSection row = Row();
        Vector3[] centres = Flags(row).Select(flag => row.transform.InverseTransformPoint(flag.transform.TransformPoint(default))).ToArray();
        // Centres are 61.2 apart, which is the 68 flag width times the 0.9 scale, so the flags sit
        // with no gap.
        Assert.Equal(new[] { 354.6f, 415.8f, 477f, 538.2f, 599.4f, 660.6f }, centres.Select(centre => MathF.Round(centre.x, 1)));
        Assert.All(centres, centre => Assert.Equal(0, centre.y, 3));
        Assert.All(Flags(row), flag => Assert.Equal(.9f, Scale(flag)));
        Assert.All(row.GetComponentsInChildren<HorizontalLayoutGroup>(), group => Assert.False(group.enabled));
        // At a width of 330 no grid fits, so the notice appears and every flag is hidden.
        page.startingLayout.sizeDelta = new Vector2(330, 450);
        Frame();
        Assert.StartsWith("No room for flags", Status);
        Assert.DoesNotContain(Flags(row), Shown);
    }

    [Fact]
    public void FilterCyclesAndShowsOnlyTheFlagsThatPass()
    {
        Open(false, Mixed, Mixed, Mixed, Done);
        Click(FilterButton);
        Assert.Equal("Missing", Caption(FilterButton));
        // Under Missing, only Mixed's fourth flag, rank -1, passes.
        Assert.Equal(new[] { false, false, false, true, false, false }, Flags(Row()).Select(Shown));
        page.clanPage = 1;
        page.RefreshPage();
        // The second clan page holds only Done, which has nothing missing.
        Assert.Equal("No matches · Completed 2/2", Status);
        page.clanPage = 0;
        page.RefreshPage();
        Click(FilterButton);
        Assert.Equal("Below target rank", Caption(FilterButton));
        // The goal starts at C10, so only the rank-10 flag fails the below-target filter; -1
        // counts as below.
        Assert.Equal(new[] { false, true, true, true, true, true }, Flags(Row()).Select(Shown));
        Click(FilterButton);
        // The third click wraps the filter back to All.
        Assert.Equal("All", Caption(FilterButton));
    }

    [Fact]
    public void CovenantGoalSetsWhatCountsAsWon()
    {
        Open(false, Mixed);
        // The rank button appears only under the below-target filter.
        Assert.False(Buttons[RankButton].gameObject.activeSelf);
        Click(FilterButton);
        Click(FilterButton);
        Assert.True(Buttons[RankButton].gameObject.activeSelf);
        Assert.Equal("Completed 1/6 · C10", Status);
        Click(RankButton);
        // The first click moves the goal to C1: ranks 10, 7, 3 and 5 pass, while 0 and -1 fail,
        // giving 4/6.
        Assert.Equal("Completed 4/6 · C1", Status);
        // Nine further clicks step the goal from C1 up to C10.
        for (int click = 0; click < 9; click++) Click(RankButton);
        Assert.Equal("C10", Caption(RankButton));
    }

    [Fact]
    public void PagerPagesOverflowingFlagsAndStartsAgainOnAnotherPage()
    {
        Open(false, Long, Mixed, Mixed, Long);
        Assert.False(Buttons[PrevButton].interactable);
        Click(NextButton);
        // 24/30 is 5 + 5 + 14 won out of 6 + 6 + 18 flags.
        Assert.Equal("Completed 24/30 · 2/2", Status);
        Assert.Equal((true, false), (Buttons[PrevButton].interactable, Buttons[NextButton].interactable));
        Assert.Equal(4, Flags(Row()).Count(Shown));
        page.clanPage = 1;
        page.RefreshPage();
        // Another clan page restarts the flag pager at 1.
        Assert.Equal("Completed 14/18 · 1/2", Status);
    }

    [Fact]
    public void CopyPutsTheReportOnTheClipboardAndSaysCopiedForOneAndAHalfSeconds()
    {
        Open(false, Mixed);
        Click(CopyButton);
        Assert.Contains("Visible page: 5/6 (goal C0)", GUIUtility.systemCopyBuffer);
        Assert.Equal("Copied", Caption(CopyButton));
        Frame(1.4f);
        Assert.Equal("Copied", Caption(CopyButton));
        // 1.4 s plus 0.2 s passes the 1.5 s hold, so the caption reverts.
        Frame(.2f);
        Assert.Equal("Copy diagnostics", Caption(CopyButton));
    }

    [Fact]
    public void ControllerConfirmRunsAStripButtonOnceAFrameAndFocusSkipsHiddenFlags()
    {
        Open(false, Done, Mixed);
        // Confirm and the Click that follows land in the same frame, yet the filter moves only one
        // step, from All to Missing.
        Assert.True(Confirm(Buttons[FilterButton]));
        Click(FilterButton);
        Assert.Equal("Missing", Caption(FilterButton));
        Assert.False(Confirm(Flags(Row(1))[0].GetComponent<IGameUIComponent>()));
        // Mixed's only missing flag, index 3, becomes the row's default focus.
        Assert.Same(Flags(Row(1))[3].GetComponent<IGameUIComponent>(), Row(1).GetDefaultGameUISelectable());
        Assert.Same(Buttons[FilterButton], page.GetDefaultGameUISelectable());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ChangeAnimationRestoresTheFlagsAndHoldsTheStripUntilItEnds(bool closed)
    {
        Open(false, Mixed);
        // While this animation runs, flags show at scale 1 and the strip ignores clicks, so the
        // filter stays All.
        page.StartCoroutine("AnimateChangesCoroutine");
        Assert.All(Flags(Row()), flag => Assert.Equal(1f, Scale(flag)));
        Click(FilterButton);
        Assert.Equal("All", Caption(FilterButton));
        // Closing the section stops the animation; reopening it refreshes the page.
        if (closed) { page.gameObject.SetActive(false); page.gameObject.SetActive(true); page.RefreshPage(); }
        else for (int frame = 0; frame < 3; frame++) Frame();
        // Whether the animation ends or the section is closed, the grid scale comes back.
        Assert.All(Flags(Row()), flag => Assert.Equal(.9f, Scale(flag)));
        Click(FilterButton);
        Assert.Equal("Missing", Caption(FilterButton));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SetOrDestroyGivesTheFlagsBackAsFirstSeen(bool destroyed)
    {
        Open(false, Mixed);
        Click(FilterButton);
        ClanChecklistSection row = Row();
        SubclanVictoryItem[] flags = Flags(row);
        CanvasGroup[] canvases = flags.Select(flag => flag.GetComponent<CanvasGroup>()).ToArray();
        HorizontalLayoutGroup[] groups = row.GetComponentsInChildren<HorizontalLayoutGroup>();
        // Both paths must put back the flag state captured on first sight.
        if (destroyed) UnityEngine.Object.Destroy(row.gameObject);
        else row.Set(Mixed);
        // The restored layout is two lines of three flags, 72 apart.
        Assert.Equal(new[] { 34f, 106f, 178f, 34f, 106f, 178f }, flags.Select(flag => flag.transform.localPosition.x));
        Assert.All(flags, flag => Assert.Equal(1f, Scale(flag)));
        Assert.All(canvases, canvas => Assert.Equal((1f, true, true), (canvas.alpha, canvas.blocksRaycasts, canvas.interactable)));
        Assert.All(groups, group => Assert.True(group.enabled));
    }

    [Fact]
    public void LockedAlliesHintShowsUntilPage5IsUnlocked()
    {
        Open(false, Mixed);
        // With Page5 locked, the hint shows along with its tooltip.
        Assert.Equal("More allies to unlock", Notice(1).text);
        Assert.StartsWith("More allies will appear", Notice(1).GetComponent<TooltipProviderComponent>().body);
        save.GetMetagameSave().Unlock(MetagameSaveData.UnlockedFeature.Page5);
        page.RefreshPage();
        Assert.False(Notice(1).gameObject.activeSelf);
    }

    [Fact]
    public void LanguageSwitchRelabelsTheStripOnTheNextFrame()
    {
        Open(false, Mixed);
        LocalizationManager.CurrentLanguageCode = "fr";
        // The caption keeps its old text until the next frame.
        Assert.Equal("All", Caption(FilterButton));
        Frame();
        Assert.Equal(("Toutes", "Terminées 5/6"), (Caption(FilterButton), Status));
    }

    [Fact]
    public void ResizeRedrawsOnTheNextFrameAndClampsTheBatch()
    {
        Open(false, Long);
        Click(NextButton);
        page.startingLayout.sizeDelta = new Vector2(1400, 450);
        // The status keeps its old text until a frame passes.
        Assert.Equal("Completed 14/18 · 2/2", Status);
        Frame();
        // At 1400 wide all 18 flags fit on one page, so the page count drops from the status.
        Assert.Equal("Completed 14/18", Status);
        Assert.All(Flags(Row()), flag => Assert.True(Shown(flag)));
    }
}
