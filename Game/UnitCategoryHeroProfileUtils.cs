/*
 * Builds a unit category's icon sprite name and localization key from the unit's content entry,
 * folding each Titan category into its base category first.
 */
using UnityEngine;
using Common;

public static class UnitCategoryHeroProfileUtils
{

    public static string spriteName(string name)
    {
        Common.UnitCategory category = Flatten(Lanes.Content.UnitsData[name].category);
        return "icon_" + category.ToString(); 
    }
    public static string tid(string name)
    {
        Common.UnitCategory category = Flatten(Lanes.Content.UnitsData[name].category);
        return "TID_CATEGORY_" + category.ToString().ToUpper();  
    }

    /// <summary>
    /// Maps the four Titan categories to their base ones and passes any other category through
    /// unchanged. Example: TitanTank gives icon_Tank and TID_CATEGORY_TANK.
    /// </summary>
    private static Common.UnitCategory Flatten(Common.UnitCategory category)
    {
        switch(category)
        {
            case Common.UnitCategory.TitanDps:
                return Common.UnitCategory.Dps;
            case Common.UnitCategory.TitanSupport:
                return Common.UnitCategory.Support;
            case Common.UnitCategory.TitanTank:
                return Common.UnitCategory.Tank;
            case Common.UnitCategory.TitanHealer:
                return Common.UnitCategory.Healer;
            default:
                return category;
        }
    }
}
