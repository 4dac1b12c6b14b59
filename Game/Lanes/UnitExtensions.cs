/*
 * Extension helpers that find unit avatar sprites in Unity Resources and read unit and
 * player-profile data against the loaded Content tables. The three GetAvatarS overloads all end in
 * GetUnitAvatar. GetUnitAvatar looks up the unit's prefab in Content.UnitsData and picks one
 * sprite from that prefab's avatar sheet by suffix; GetBossAvatar does the same for a bare image
 * name. The other helpers give a unit's tier, check whether it is enabled, and count tokens and
 * materials in a profile. Content must be loaded first.
 */
using Common;
using Messages;
using ServiceMessages;
using UnityEngine;
using System.Linq;
using Model;

namespace Lanes
{
    public static class UnitExtensions
    {
        public static Sprite GetAvatarS(this Messages.UnitDescription unit, Avatar avatarType)
        {
            // Wraps the name in a temporary ServiceMessages.Unit so that the same lookup path is
            // used.
            var serviceUnit = new ServiceMessages.Unit();
            serviceUnit.name = unit.name;

            return serviceUnit.GetAvatarS(avatarType);
        }

        public static Sprite GetAvatarS(this ServiceMessages.Unit unit, Avatar avatarType)
        {
            return GetUnitAvatar(unit.name, avatarType);
        }

        /// <summary>
        /// This overload uses the unit's id, not a name, as the UnitsData key.
        /// </summary>
        public static Sprite GetAvatarS(this UnitData unit, Avatar avatarType)
        {
            return GetUnitAvatar(unit.id, avatarType);
        }
        
        public static Sprite GetUnitAvatar (this string name, Avatar avatarType)
        {
            // "Vee" skips the table and loads one sprite from a fixed path, whatever avatarType
            // is.
            if (name == "Vee")
            {
                return Resources.Load<Sprite>("Avatars/Vee");
            }

            // An unknown name returns null instead of throwing.
            if (!Content.UnitsData.ContainsKey(name))
                return null;

            var unit = Content.UnitsData[name];

            string post = string.Empty;
            // An Avatar value not listed leaves post empty, so the search looks for a sprite named
            // exactly after the prefab.
            switch (avatarType)
            {
                case Avatar.Button:
                    post = "_avatar_button";
                    break;
                case Avatar.Card:
                    post = "_avatar_card";
                    break;
                case Avatar.Card_Long:
                    post = "_avatar_cardlong";
                    break;
                case Avatar.Circle:
                    post = "_avatar_circle";
                    break;
                case Avatar.Hud:
                    post = "_avatar_hud";
                    break;
                case Avatar.Versus:
                    post = "_avatar_versus";
                    break;
            }

            // Example: prefab X with Avatar.Card loads every sprite under
            // "Avatars/avatar/X_avatar" and returns the one named "X_avatar_card". It returns null
            // when no sprite has that name.
            var icons = Resources.LoadAll<Sprite>("Avatars/avatar/" + unit.prefab + "_avatar");
            return icons.FirstOrDefault(o => o.name == unit.prefab + post);
        }
        
        public static Sprite GetBossAvatar(string image, Avatar avatarType)
        {
            string post = string.Empty;
            // The image name is used as both the resource path and the sprite prefix, so the
            // suffixes leave out "_avatar". Image B with Avatar.Hud loads "Avatars/avatar/B" and
            // picks "B_hud".
            switch (avatarType)
            {
                case Avatar.Button:
                    post = "_button";
                    break;
                case Avatar.Card:
                    post = "_card";
                    break;
                case Avatar.Card_Long:
                    post = "_cardlong";
                    break;
                case Avatar.Circle:
                    post = "_circle";
                    break;
                case Avatar.Hud:
                    post = "_hud";
                    break;
                case Avatar.Versus:
                    post = "_versus";
                    break;
            }

            var icons = Resources.LoadAll<Sprite>("Avatars/avatar/" + image);
            return icons.FirstOrDefault(o => o.name == image + post);
        }

        public static int GetTier(this ServiceMessages.Unit unit)
        {
            // An unknown unit logs an error and gets tier 2, the same tier as the titan
            // categories.
            if(!Content.UnitsData.ContainsKey(unit.name))
            {
                Debug.LogError("ERROR: La unit: '" + unit.name + "' no se encuentra en Content.UnitsData");
                return 2;
            }

            // The four base categories are tier 1, the titan categories are tier 2, Invoker is
            // tier 0, and any other category is -1.
            switch (Content.UnitsData[unit.name].category)
            {
                case UnitCategory.Dps:
                case UnitCategory.Support:
                case UnitCategory.Tank:
                case UnitCategory.Healer:
                    return 1;
                case UnitCategory.TitanDps:
                case UnitCategory.TitanSupport:
                case UnitCategory.TitanTank:
                case UnitCategory.TitanHealer:
                    return 2;
                case UnitCategory.Invoker:
                    return 0;
                default:
                    return -1;
            }
        }

        public static bool isAvailable(this ServiceMessages.Unit unit)
        {
            // Indexes the table directly, so an unknown name throws KeyNotFoundException instead
            // of using GetTier's fallback.
            return !Content.UnitsData[unit.name].disabled;
        }

        public static int GetNumTokens(this ServiceMessages.PlayerProfileData profile, MetaContentParser metacontent, string unit_id)
        {
            if (!metacontent.unitsData.ContainsKey(unit_id))
            {
                Debug.LogError(string.Format("{0} not found in UnitsData", unit_id));
                return 0;
            }

            // The unit is looked up by unit_id, and its id field becomes the token name searched
            // in the profile.
            var token_name = metacontent.unitsData[unit_id].id;
            return GetNumTokens(profile, token_name);
        }

        public static int GetNumTokens(this ServiceMessages.PlayerProfileData profile, string token_name)
        {
            // Only the first entry with a matching id is counted; no entry gives 0.
            var token_data = profile.tokens.Where(t => t.id == token_name).FirstOrDefault();
            return (token_data == null) ? 0 : token_data.quantity;
        }

        public static int GetNumMaterials(this ServiceMessages.PlayerProfileData profile, MetaContentParser metacontent, string mat_id)
        {
            // Uses the same first-match rule as tokens, and gives 0 when the profile has no such
            // material.
            var res = profile.materials.Where(t => t.id == mat_id).FirstOrDefault();
            return (res == null) ? 0 : res.quantity;
        }

        public static int GetXP(this ServiceMessages.PlayerProfileData profile, MetaContentParser metacontent)
        {
            // Returns whatever Profile.GetLevel computes for the profile; no other lookup is done
            // here.
            return Profile.GetLevel(profile, metacontent);
        }
    }
}
