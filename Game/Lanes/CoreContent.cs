/*
 * Keeps core unit and power definitions in a static Common.ContentParser built from text. Unlike
 * Content.LoadContent, this LoadContent has no guard, so every call replaces the parser. Units and
 * Powers read through the current parser and throw before the first load.
 */
using Common;
using Messages;
using ServiceMessages;
using System.Collections.Generic;
using UnityEngine;

namespace Lanes
{
    class CoreContent : MonoBehaviour
    {
        public static string ContentBucket = "dorrinia.lanes.content.prod";

        public static Dictionary<string, Messages.UnitDescription> Units
        {
            get
            {
                return contentParser.units;
            }
        }

        public static Dictionary<string, Messages.UnitPower> Powers
        {
            get
            {
                return contentParser.powers;
            }
        }

        /// <summary>
        /// Set to true by each LoadContent and cleared only by Invalidate.
        /// </summary>
        public static bool Downloaded { get; private set; }

        public static Common.ContentParser ContentParser
        {
            get
            {
                return contentParser;
            }
        }

        public static void LoadContent(string text)
        {
            contentParser = new Common.ContentParser(text);
            Downloaded = true;
        }

        public static void Invalidate()
        {
            Downloaded = false;
        }

        static Common.ContentParser contentParser;
    }
}
