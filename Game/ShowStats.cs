/*
 * Builds stat rows in an NGUI grid, one prefab instance per stat with an upgrade delta. unit
 * computes current and next-level stats on copies of the core description. ability and powerup
 * evaluate each visual stat's leveled text. Both end in the private AddStat that fills a row and
 * its StatController. Grids are cleared before filling and flagged for reposition after.
 */
using System;
using System.Linq;
using B83.ExpressionParser;
using Common;
using GameObject = UnityEngine.GameObject;
using InGame.Utils;
using Lanes;
using static Lanes.MetaContentParser;
using ServiceMessages;
using UnityEngine;

public static class ShowStats
{
    /// <summary>
    /// Selects which readiness check AddStat uses, and is stored on each row's StatController.
    /// </summary>
    public enum type
    {
        unit,
        powerup,
        cloned_unit
    }

    public static void unit(string unitName, UIGrid grid_stats, GameObject stat_prefab, bool isMaxLevel, bool isTotemUnit = false
        , Messages.UnitDescription dummy = null, bool popupUpgradeCompleted = false)
    {
        //SPONSORED
        bool isSponsored = Model.Sponsored.IsSponsored(PlayerProfile.Instance.data, Lanes.Content.Parser, unitName);
        // Sponsored units are read from the sponsor data and others from the profile. Either one
        // is copied, so the level changes below stay local.
        ServiceMessages.Unit old_unit = !isSponsored ? Model.Unit.FindUnit(unitName, PlayerProfile.Instance.data, isTotemUnit).Copy() : Model.Sponsored.GetUnit(PlayerProfile.Instance.data, unitName).Copy();
        
        NGUITools.DestroyChildren(grid_stats.transform);

        // Two copies of one description get modifiers for two levels; a dummy replaces the core
        // entry when given.
        Messages.UnitDescription coreUnitOld = dummy != null ? dummy.Copy() : CoreContent.Units[unitName].Copy();
        Messages.UnitDescription coreUnitUpgrade = dummy != null ? dummy.Copy() : CoreContent.Units[unitName].Copy();

        // With a dummy, the power level drives the modifiers.
        old_unit.level = (dummy != null) ? old_unit.power_level : old_unit.level;
        ShowStats.type stat_type = ((dummy != null) ? ShowStats.type.cloned_unit : ShowStats.type.unit);
        // Totem units without a dummy become powerup; every other case ends as unit.
        stat_type = (stat_type == ShowStats.type.unit && isTotemUnit ? ShowStats.type.powerup : ShowStats.type.unit);

        // After an upgrade the profile already holds the new level, so old is stepped back.
        // Example at level 5: a completed popup shows 4 → 5, a normal view shows 5 → 6, and at max
        // level both sides use 5, so the delta is 0.
        if (popupUpgradeCompleted)
            old_unit.level--;

        CoreContent.ContentParser.ApplyLevelModifiers(old_unit, coreUnitOld);

        old_unit.level = (!isMaxLevel) ? old_unit.level + 1 : old_unit.level;
        CoreContent.ContentParser.ApplyLevelModifiers(old_unit, coreUnitUpgrade);

        //Damage or Magic damage
        if (coreUnitUpgrade.stats.magic_dps > 0)
        {
            // Magic damage replaces damage when the upgraded stats have any; its tooltip key comes
            // from the last argument.
            AddStat("magicdps", coreUnitOld.stats.magic_dps, coreUnitUpgrade.stats.magic_dps, grid_stats, stat_prefab, stat_type, popupUpgradeCompleted, "magicdps");
        }
        else
        {
            AddStat("damage", coreUnitOld.stats.dps, coreUnitUpgrade.stats.dps, grid_stats, stat_prefab, stat_type, popupUpgradeCompleted, "dps");
        }

        //HP
        AddStat("hp", coreUnitOld.stats.hp, coreUnitUpgrade.stats.hp, grid_stats, stat_prefab, stat_type, popupUpgradeCompleted);

        //Heal
        if (coreUnitOld.automatic != null)
        {
            // Heal shows only with an automatic ability and a positive next-level heal; both
            // values are truncated to int.
            float newHealValue = Common.Parameter.ParseFloat(coreUnitUpgrade.automatic.parameters, "heal", 0);
            // Only show healing stat if nonzero healing
            if (newHealValue > 0) {
                float oldHealValue = Common.Parameter.ParseFloat(coreUnitOld.automatic.parameters, "heal", 0);
                AddStat("heal", (int)oldHealValue, (int)newHealValue, grid_stats, stat_prefab, stat_type, popupUpgradeCompleted);
            }
        }
        grid_stats.repositionNow = true;
    }

    public static void ability(Messages.UnitPower ability, int ability_level, UIGrid grid_stats, GameObject stat_prefab, bool isMaxLevel, bool popupUpgradeCompleted = false)
    {
        NGUITools.DestroyChildren(grid_stats.transform);

        // powerup does not clear the grid, so ability is the entry point that rebuilds it.
        powerup(ability, ability_level, grid_stats, stat_prefab, isMaxLevel, popupUpgradeCompleted);

        grid_stats.repositionNow = true;
    }

    public static void powerup(Messages.UnitPower ability, int ability_level, UIGrid grid_stats, GameObject stat_prefab, bool isMaxLevel, bool popupUpgradeCompleted = false)
    {
        if (ability == null)
        {
            return;
        }

        // Null visual stats are skipped; each other one becomes one row.
        foreach (var visualStat in ability.visualStats.Where(o => o != null))
        {
            // ability_level is 1-based: level 1 reads levels[0] and, unless at max, levels[1].
            // When not at max it must stay below the array length.
            var LevelValue = ability.levels[ability_level - 1];
            var NextLevelValue = isMaxLevel ? LevelValue : ability.levels[ability_level];

            // Getting the text
            var powerupText = visualStat.text;
            var ability_variation = 0;

            if (!string.IsNullOrEmpty(visualStat.text_parameters))
            {
                try
                {
                    var csharpParser = new ExpressionParser();
                    var parameterStr = visualStat.text_parameters;
                    // Example: parameters "10*{L}" with level values 2 and 3 evaluate to 20 and
                    // 30, so the text gets "20" and the variation is 10. Without {L}, the raw
                    // parameter string is passed and the variation is 0.
                    if(parameterStr != null && parameterStr.Contains ("{L}")){
                        var expressionStr = visualStat.text_parameters.Replace("{L}", "L");
                        var expression = csharpParser.EvaluateExpression(expressionStr);
                        expression.Parameters["L"].Value = LevelValue;
                        var leveledResult = expression.Value;

                        parameterStr = leveledResult.ToString();
                        expression.Parameters["L"].Value = NextLevelValue;
                        var nextLevelResult = expression.Value;
                        ability_variation = Mathf.RoundToInt((float) (nextLevelResult - leveledResult));
                    }
                   else {
                        ability_variation = 0;
                    }
                    
                    powerupText = InGame.Utils.LocUtils.Localize(visualStat.text, parameterStr);
                }
                catch (Exception e)
                {
                    // On any parse or evaluation failure, the error is logged and the row keeps
                    // the unlocalized text key.
                    Debug.LogError("ShowStats : Error evaluating text=" + visualStat.text + ", text_params=" + visualStat.text_parameters + ", message=" + e.Message);
                }
            }else{
                powerupText = InGame.Utils.LocUtils.Localize (visualStat.text);
            }
            var icon = "icon_" + visualStat.icon;
            // Readiness uses the power upgrade check for the current hero.
            var upgradeIsReady = Model.Unit.isUpgradePowerReady(CurrentHero.id, PlayerProfile.Instance.data, Content.Parser);
            AddStat(icon, powerupText, ability_variation, visualStat.text_tooltip, grid_stats, stat_prefab, ShowStats.type.powerup, upgradeIsReady, popupUpgradeCompleted);
        }
    }

    private static void AddStat(string s, int value, int valueMod, UIGrid grid_stats, GameObject stat_prefab, type type, bool popupUpgradeCompleted = false, string specialtooltip = null)
    {
        // Example: hp going from 100 to 120 gives icon_hp, tooltip TID_TOOLTIP_HP and a +20 delta;
        // magicdps maps to icon_magic_damage.
        var icon = (s == "magicdps") ? "icon_magic_damage" : "icon_" + s;
        var localize = !string.IsNullOrEmpty(specialtooltip) ? specialtooltip : s;
        var text = HeroStatsTexts.statsText(localize, value.ToString(), 0);
        var localize_tooltip = "TID_TOOLTIP_" + localize.ToUpper();
        var mod =valueMod - value;

        var upgradeIsReady = false;
        
        switch (type)
        {
            case ShowStats.type.unit:
                upgradeIsReady = Model.Unit.isUpgradeUnitReady(CurrentHero.id, PlayerProfile.Instance.data, Content.Parser);
                break;
            case ShowStats.type.powerup:
                upgradeIsReady = Model.Unit.isUpgradePowerReady(CurrentHero.id, PlayerProfile.Instance.data, Content.Parser);
                break;
            case ShowStats.type.cloned_unit:
                upgradeIsReady = Model.Unit.isUpgradePowerReady(CurrentHero.id, PlayerProfile.Instance.data, Content.Parser);
                break;
        }

        // A just-completed upgrade always counts as ready.
        if (popupUpgradeCompleted)
            upgradeIsReady = true;

        AddStat(icon, text, mod, localize_tooltip, grid_stats, stat_prefab, type, upgradeIsReady, popupUpgradeCompleted);
    }

    private static void AddStat(string icon, string text, int upgrade, string tooltip, UIGrid grid_stats, GameObject stat_prefab, type type, bool upgradeIsReady, bool showArrowsUpgrade)
    {
        GameObject obj = NGUITools.AddChild(grid_stats.gameObject, stat_prefab);

        obj.transform.FindChild("icon").GetComponent<UISprite>().spriteName = icon;
        obj.GetComponent<UILabel>().text = text;
        obj.GetComponent<Tooltip>().tidText = tooltip;
        // The delta label starts hidden and sits right after the printed width of the main text;
        // StatController decides when it shows.
        Transform upgradeStat = obj.transform.FindChild("upgrade");
        upgradeStat.GetComponent<UILabel>().text = "  +" + upgrade.ToString();
        upgradeStat.gameObject.SetActive(false);
        upgradeStat.localPosition = new Vector3(obj.GetComponent<UILabel>().printedSize.x, upgradeStat.localPosition.y);
        obj.GetComponent<StatController>().type = type;
        // Any nonzero delta, negative included, marks an upgrade; together with showArrowsUpgrade
        // it also marks the row ready.
        obj.GetComponent<StatController>().hasUpgrade = upgrade == 0 ? false : true;
        obj.GetComponent<StatController>().upgradeIsReady = upgradeIsReady || (upgrade == 0 ? false : showArrowsUpgrade);
        obj.GetComponent<StatController>().showArrowsUpgrade(showArrowsUpgrade);
    }
}
