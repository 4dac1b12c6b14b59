/*
 * Keeps the parsed meta game content in static state and exposes each parsed table as a static
 * property that reads from the current MetaContentParser. LoadContent parses the text into a new
 * parser, builds Globals from it and sets Downloaded. Invalidate only clears the flag, so the next
 * LoadContent rebuilds both. Before the first load, parser is null: reading any table property
 * throws NullReferenceException and Globals returns null.
 */
using Common;
using ServiceMessages;
using System.Collections.Generic;
using UnityEngine;

namespace Lanes
{
    [ExecuteInEditMode]
    public class Content : MonoBehaviour
    {
        /// <summary>
        /// Holds the same text as CoreContent.ContentBucket, but the two are separate mutable
        /// fields, so changing one does not change the other.
        /// </summary>
        public static string ContentBucket = "dorrinia.lanes.content.prod";

        /// <summary>
        /// Returns the Globals built during the last successful LoadContent.
        /// </summary>
        public static Globals Globals
        {
            get
            {
                return globals;
            }
        }

        /// <summary>
        /// Every table property goes through Parser on each read. After a reload, a caller that
        /// reads the property again gets the new parser's table, but a reference kept from earlier
        /// still points to the old one.
        /// </summary>
        public static Dictionary<string, UnitData> UnitsData
        {
            get
            {
                return Parser.unitsData;
            }
        }

        public static Dictionary<string, ServiceMessages.Material> Materials
        {
            get
            {
                return Parser.materials;
            }
        }

        public static Dictionary<string, ServiceMessages.Upgrade> Upgrades
        {
            get
            {
                return Parser.upgrades;
            }
        }

        public static Dictionary<string, ServiceMessages.Feed> Feeds
        {
            get
            {
                return Parser.feeds;
            }
        }

        public static Dictionary<string, TutorialStep> Tutorial
        {
            get
            {
                return Parser.tutorial;
            }
        }

        public static Dictionary<string, Rank> Ranks
        {
            get
            {
                return Parser.ranks;
            }
        }

        public static Dictionary<string, Token> Tokens
        {
            get
            {
                return Parser.tokens;
            }
        }

        public static Dictionary<string, ShopItem> Shop
        {
            get
            {
                return Parser.shopItems;
            }
        }

        public static Dictionary<string, Dictionary<string, MetaContentParser.SkinData>> Skins
        {
            get
            {
                return Parser.skins;
            }
        }

        public static Dictionary<string, SKU> SKUs
        {
            get
            {
                return Parser.skus;
            }
        }

        public static Dictionary<string, Box> Boxes
        {
            get
            {
                return Parser.boxes;
            }
        }

        public static Dictionary<string, GuaranteedBox> GuaranteedBoxes
        {
            get
            {
                return Parser.guaranteedboxes;
            }
        }

        public static Dictionary<string, CountryFlag> CountryFlags
        {
            get
            {
                return Parser.countryFlags;
            }
        }

        public static Dictionary<string, ServiceMessages.Bundle> Bundles
        {
            get
            {
                return Parser.bundles;
            }
        }

        public static Dictionary<string, Model.Quest> Quests
        {
            get
            {
                return Parser.quests;
            }
        }

        public static Dictionary<string, Model.Condition> Conditions
        {
            get
            {
                return Parser.conditions;
            }
        }

        public static Dictionary<string, Model.Achievement> Achievements
        {
            get
            {
                return Parser.achievements;
            }
        }

        public static Dictionary<string, GUIElem> GUIElems
        {
            get
            {
                return Parser.guiElems;
            }
        }

        public static Dictionary<string, XPEntry> xp
        {
            get
            {
                return Parser.xp;
            }
        }

        public static Dictionary<string, BannedIDs> BannedIDs
        {
            get
            {
                return Parser.BannedIDs;
            }
        }
        
        public static Dictionary<string, ColorContent> ColorContent
        {
            get
            {
                return Parser.ColorContent;
            }
        }

        public static Dictionary<string, MetaContentParser.LevelData> Scenes
        {
            get
            {
                return Parser.scenes;
            }
        }

        public static Dictionary<string, MetaContentParser.AssetBundle> AssetBundles
        {
            get
            {
                return Parser.assetBundles;
            }
        }

        public static Dictionary<string, MetaContentParser.CampaignBattle> CampaignPVE
        {
            get
            {
                return Parser.campaignPVE;
            }
        }

        public static Dictionary<string, MetaContentParser.BossFight> BossFights
        {
            get
            {
                return Parser.bossFights;
            }
        }

        /// <summary>
        /// Unlike the keyed tables, this one is a List, so rows keep their order.
        /// </summary>
        public static List<UnlockOrderRow> UnlockOrder
        {
            get
            {
                return Parser.unlockOrder;
            }
        }

        public static Dictionary<string, ShopOffers> ShopOffers
        {
            get
            {
                return Parser.shopOffers;
            }
        }

        public static Dictionary<string, BoxesCycle> BoxesCycle
        {
            get
            {
                return Parser.boxesCycles;
            }
        }

        /// <summary>
        /// Only LoadContent sets this to true and only Invalidate sets it to false.
        /// </summary>
        public static bool Downloaded
        {
            get;
            private set;
        }

        public static MetaContentParser Parser
        {
            get
            {
                return parser;
            }
        }

        /// <summary>
        /// When Downloaded is already true, the text is ignored, so fresh content needs Invalidate
        /// first.
        /// </summary>
        public static void LoadContent(string text)
        {
            if (Downloaded == false)
            {
                // The parser field is replaced before parsing. If ParseContent throws, parser
                // holds the partly filled instance, but Downloaded stays false, so the next call
                // tries again.
                parser = new MetaContentParser();
                parser.ParseContent(text, false);
                // Globals is built after parsing because it is made from the filled parser.
                globals = new Globals(parser);

                Downloaded = true;
            }
        }

        /// <summary>
        /// Leaves parser and globals in place, so the properties keep returning the old tables
        /// until the next LoadContent.
        /// </summary>
        public static void Invalidate()
        {
            Downloaded = false;
        }

        private static MetaContentParser parser;
        private static Globals globals;
    }
}
