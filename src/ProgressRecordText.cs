/*
 * Supplies the panel's own captions and notices in twelve languages from a fixed table. Get
 * reduces the current localization code to a table key and falls back to English when no entry
 * exists.
 */
using System;
using System.Collections.Generic;
using I2.Loc;

namespace mt2_custom_clan_ui_fixes.Plugin;
internal static class ProgressRecordText
{
    /// <summary>
    /// Every array uses the same slot order: 0 below-rank filter, 1 copy button, 2 completed
    /// prefix, 3 tooltip body, 4 no matches, 5 copied, 6 no room, 7 locked hint. Keys are matched
    /// case-insensitively.
    /// </summary>
    private static readonly Dictionary<string, string[]> Text = new(StringComparer.OrdinalIgnoreCase)
    {
        ["en"] = new[] { "Below target rank", "Copy diagnostics", "Completed", "More allies will appear after unlocking the original Monster Train clans.", "No matches", "Copied", "No room for flags", "More allies to unlock" },
        ["es"] = new[] { "Por debajo del rango", "Copiar diagnóstico", "Completadas", "Aparecerán más aliados al desbloquear los clanes del primer Monster Train.", "Sin resultados", "Copiado", "Sin espacio para las banderas", "Quedan aliados por desbloquear" },
        ["fr"] = new[] { "Sous le rang cible", "Copier le diagnostic", "Terminées", "D’autres alliés apparaîtront après le déblocage des clans du premier Monster Train.", "Aucun résultat", "Copié", "Place insuffisante", "D’autres alliés à débloquer" },
        ["de"] = new[] { "Unter dem Zielrang", "Diagnose kopieren", "Abgeschlossen", "Nach dem Freischalten der Clans aus dem ersten Monster Train erscheinen weitere Verbündete.", "Keine Treffer", "Kopiert", "Kein Platz für Banner", "Weitere Verbündete freischaltbar" },
        ["ru"] = new[] { "Ниже целевого ранга", "Копировать диагностику", "Завершено", "Новые союзники появятся после открытия кланов из первой Monster Train.", "Нет результатов", "Скопировано", "Нет места для знамён", "Остались закрытые союзники" },
        ["pt"] = new[] { "Abaixo do rank alvo", "Copiar diagnóstico", "Concluídas", "Mais aliados aparecerão após desbloquear os clãs do primeiro Monster Train.", "Sem resultados", "Copiado", "Sem espaço para bandeiras", "Mais aliados para desbloquear" },
        ["zh"] = new[] { "低于目标等级", "复制诊断信息", "已完成", "解锁初代《怪物火车》的氏族后，将会显示更多盟友。", "无结果", "已复制", "没有空间显示旗帜", "还有盟友待解锁" },
        ["zh-hant"] = new[] { "低於目標等級", "複製診斷資訊", "已完成", "解鎖初代《怪物火車》的氏族後，將會顯示更多盟友。", "無結果", "已複製", "沒有空間顯示旗幟", "還有盟友待解鎖" },
        ["ko"] = new[] { "목표 등급 미만", "진단 정보 복사", "완료", "전작 몬스터 트레인의 클랜을 잠금 해제하면 동맹이 더 표시됩니다.", "결과 없음", "복사됨", "깃발을 표시할 공간이 부족합니다", "잠긴 동맹이 있습니다" },
        ["ja"] = new[] { "目標ランク未満", "診断情報をコピー", "達成済み", "初代Monster Trainのクランを解放すると、同盟先が増えます。", "該当なし", "コピー済み", "旗の表示スペースが不足しています", "未解放の同盟先があります" },
        ["it"] = new[] { "Sotto il grado obiettivo", "Copia diagnostica", "Completate", "Dopo aver sbloccato i clan del primo Monster Train appariranno altri alleati.", "Nessun risultato", "Copiato", "Spazio insufficiente per le bandiere", "Altri alleati da sbloccare" },
        ["pl"] = new[] { "Poniżej docelowej rangi", "Kopiuj diagnostykę", "Ukończone", "Po odblokowaniu klanów z pierwszego Monster Train pojawią się kolejni sojusznicy.", "Brak wyników", "Skopiowano", "Brak miejsca na sztandary", "Pozostali sojusznicy do odblokowania" },
    };
    /// <summary>
    /// An index outside 0 to 7 throws, since the arrays are indexed directly.
    /// </summary>
    internal static string Get(int index)
    {
        // An unlisted language such as "tr" gets the English strings.
        return (Text.TryGetValue(Language(), out var values) ? values : Text["en"])[index];
    }
    /// <summary>
    /// The table key for the current localization code, shared with CardUsageText.
    /// </summary>
    internal static string Language()
    {
        // A null code is treated as English, and underscores become hyphens, so "zh_TW" becomes
        // "zh-tw".
        string language = (LocalizationManager.CurrentLanguageCode ?? "en").ToLowerInvariant().Replace('_', '-');
        // Taiwan, Hong Kong and Hant codes share the traditional Chinese entry. Any other code is
        // cut to its first part, so "pt-BR" becomes "pt" and "zh-CN" becomes "zh".
        return language.StartsWith("zh-tw") || language.StartsWith("zh-hk") || language.StartsWith("zh-hant") ? "zh-hant" : language.Split('-')[0];
    }
}
