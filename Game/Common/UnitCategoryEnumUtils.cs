/*
 * Extension tests on the UnitCategory flags: each role check is true when the given flag bit is
 * set, and IsArmyUnit combines them.
 */
using Lanes;
using Messages;

namespace Common
{
    public static class UnitCategoryEnumUtils
    {
        public static bool IsRegularHero(this UnitCategory c)
        {
            // Any overlap with the Hero bits counts, so combined categories still match.
            return (c & UnitCategory.Hero) != 0;
        }

        public static bool IsTitan(this UnitCategory c)
        {
            return (c & UnitCategory.Titan) != 0;
        }

        public static bool IsTotemUnit(this UnitCategory c)
        {
            return (c & UnitCategory.TotemUnit) != 0;
        }

        public static bool IsArmyUnit(this UnitCategory c)
        {
            // Invoker must match exactly, while Hero and Titan match whenever their bits are set,
            // even alongside others.
            return c == UnitCategory.Invoker || c.IsRegularHero() || c.IsTitan();
        }

        public static bool IsDps(this UnitCategory c)
        {
            return (c & UnitCategory.DPS) != 0;
        }

        public static bool IsTank(this UnitCategory c)
        {
            return (c & UnitCategory.Tank) != 0;
        }

        public static bool IsSupport(this UnitCategory c)
        {
            return (c & UnitCategory.Support) != 0;
        }
    }
}
