/*
 * Stand-in for the game's own types (namespaces ShinyShoe, ShinyShoe.Loading, ShinyShoe.SyncData
 * and the global ones): selectables, tooltips, input, the save, and a plain logbook checklist page
 * that draws one row per clan of its current clan page from the save. Only the members that the
 * plug-in and the example host call. Methods that Harmony patches are never inlined, so that the
 * patches hold in optimised builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ShinyShoe;
using ShinyShoe.Loading;
using ShinyShoe.SyncData;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ShinyShoe
{
    public interface IGameUIComponent { }

    public class GameUISelectable : MonoBehaviour, IGameUIComponent { }

    public class GameUISelectableButton : GameUISelectable
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public readonly UnityEvent onClick = new();
        public void SetNavigation(Navigation navigation) { }
        /// <summary>
        /// True when the confirm control lands on this button.
        /// </summary>
        public bool TryTrigger(CoreInputControlMapping mapping, IGameUIComponent target, InputManager.Controls control)
            => control == InputManager.Controls.Confirm && ReferenceEquals(target, this);
    }

    public class TooltipProviderComponent : MonoBehaviour
    {
        public string title, body;
        public void SetTooltipLocalized(string title, string body, TooltipDesigner.TooltipDesignType designType, bool localize) { this.title = title; this.body = body; }
    }

    public static class TooltipDesigner
    {
        public enum TooltipDesignType { Custom }
    }

    public class CoreInputControlMapping { }

    public static class InputManager
    {
        public enum Controls { Confirm }
    }
}

namespace ShinyShoe.Loading
{
    public class MetagameSaveData
    {
        public enum UnlockedFeature { Page5 }
        private readonly HashSet<UnlockedFeature> unlocked = new();
        public bool IsFeatureUnlocked(UnlockedFeature feature) => unlocked.Contains(feature);
        public void Unlock(UnlockedFeature feature) => unlocked.Add(feature);
    }
}

namespace ShinyShoe.SyncData
{
    public class CompendiumSection : MonoBehaviour
    {
        private SaveManager saveManager;
        public void Initialize(SaveManager saveManager) => this.saveManager = saveManager;
        protected SaveManager Save => saveManager;
    }
}

public class SaveManager
{
    private readonly MetagameSaveData metagame = new();
    private readonly BalanceData balance = new();
    public MetagameSaveData GetMetagameSave() => metagame;
    public BalanceData GetBalanceData() => balance;
}

public class BalanceData
{
    public readonly List<ClassData> classes = new();
    public IReadOnlyList<ClassData> GetClassDatas() => classes;
}

/// <summary>
/// A clan and, for each of its allies, the best covenant level won with it, -1 when never won.
/// </summary>
public class ClassData
{
    public readonly string name;
    internal readonly SubclanData[] subclans;
    public ClassData(string name, params int[] bestLevels)
    {
        this.name = name;
        subclans = bestLevels.Select(level => new SubclanData { covenantLevels = new[] { level < 0 ? null : new CovenantLevel { highestAscensionLevel = level } } }).ToArray();
    }
}

public class SubclanData
{
    public CovenantLevel[] covenantLevels;
}

public class CovenantLevel
{
    public int highestAscensionLevel;
}

public class SubclanVictoryItem : MonoBehaviour
{
    public SubclanData data;
}

public class CompendiumSectionChecklist : CompendiumSection
{
    public const int ClansPerPage = 3;
    public RectTransform fullLayout, startingLayout;
    public int clanPage;
    private void Awake()
    {
        fullLayout = ClanChecklistSection.Child(transform, "Full layout", 0, 0, 700, 450);
        startingLayout = ClanChecklistSection.Child(transform, "Starting layout", 0, 0, 700, 450);
    }
    /// <summary>
    /// Shows the full layout once the save has unlocked Page5, else the starting one, and sets each
    /// of its rows to a clan of the current clan page, building the rows anew when the clans change.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshPage()
    {
        bool unlocked = Save.GetMetagameSave().IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.Page5);
        fullLayout.gameObject.SetActive(unlocked);
        startingLayout.gameObject.SetActive(!unlocked);
        RectTransform layout = unlocked ? fullLayout : startingLayout;
        ClassData[] clans = Save.GetBalanceData().GetClassDatas().Skip(clanPage * ClansPerPage).Take(ClansPerPage).ToArray();
        ClanChecklistSection[] rows = layout.GetComponentsInChildren<ClanChecklistSection>();
        if (!rows.Select(row => row.clan).SequenceEqual(clans))
        {
            foreach (ClanChecklistSection row in rows) Destroy(row.gameObject);
            rows = clans.Select((clan, index) => ClanChecklistSection.Build(layout, clan, index)).ToArray();
        }
        for (int index = 0; index < rows.Length; index++) rows[index].Set(clans[index]);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IGameUIComponent GetDefaultGameUISelectable() => GetComponentsInChildren<ClanChecklistSection>().FirstOrDefault()?.GetDefaultGameUISelectable();
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID) => false;
    [MethodImpl(MethodImplOptions.NoInlining)]
    private IEnumerator AnimateChangesCoroutine()
    {
        for (int frame = 0; frame < 3; frame++) yield return null;
    }
}

public class ClanChecklistSection : MonoBehaviour
{
    private static readonly TMP_FontAsset Font = new();
    public RectTransform portrait;
    public TMP_Text details;
    public Transform flagsContainer;
    internal ClassData clan;
    /// <summary>
    /// A row over its share of the layout's height, its local origin on its left edge: a portrait,
    /// a details text, and a flags container holding the clan's flags in two horizontal rows.
    /// </summary>
    internal static ClanChecklistSection Build(RectTransform layout, ClassData clan, int index)
    {
        RectTransform rect = Child(layout, clan.name, 0, 0, 0, 0, typeof(ClanChecklistSection));
        rect.anchorMin = new Vector2(0, 1 - (index + 1f) / CompendiumSectionChecklist.ClansPerPage);
        rect.anchorMax = new Vector2(1, 1 - (float)index / CompendiumSectionChecklist.ClansPerPage);
        rect.pivot = new Vector2(0, .5f);
        var row = rect.GetComponent<ClanChecklistSection>();
        row.clan = clan;
        row.portrait = Child(rect, "Portrait", 60, 0, 100, 100, typeof(Image));
        row.details = Child(rect, "Details", 210, 0, 180, 40, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        row.details.font = Font;
        row.flagsContainer = Child(rect, "Flags", 324, 0, 0, 0);
        int firstLine = (clan.subclans.Length + 1) / 2;
        for (int line = 0; line < 2; line++)
        {
            RectTransform group = Child(row.flagsContainer, "Flag row", 0, 44 - 88 * line, 0, 0, typeof(HorizontalLayoutGroup));
            for (int slot = 0; slot < (line == 0 ? firstLine : clan.subclans.Length - firstLine); slot++)
                Child(group, clan.name + " ally " + (line * firstLine + slot + 1), 34 + 72 * slot, 0, 68, 84, typeof(GameUISelectable), typeof(SubclanVictoryItem));
        }
        return row;
    }
    internal static RectTransform Child(Transform parent, string name, float x, float y, float width, float height, params Type[] components)
    {
        var rect = (RectTransform)new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray()).transform;
        rect.SetParent(parent, false);
        rect.localPosition = new Vector3(x, y, 0);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Set(ClassData clan)
    {
        this.clan = clan;
        details.text = clan.name;
        SubclanVictoryItem[] flags = flagsContainer.GetComponentsInChildren<SubclanVictoryItem>(true);
        for (int index = 0; index < flags.Length; index++) flags[index].data = clan.subclans[index];
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IGameUIComponent GetDefaultGameUISelectable() => flagsContainer.GetComponentsInChildren<SubclanVictoryItem>().FirstOrDefault()?.GetComponent<IGameUIComponent>();
}
