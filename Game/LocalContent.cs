/*
 * On Awake, loads game content from the locally stored content string and logs the content file
 * version as read from two stores.
 */
using System;
using UnityEngine;
using Lanes;
using Common;

public class LocalContent : MonoBehaviour
{
    void Awake()
    {
        CoreContent.LoadContent(ContentParser.GetLocalContentString());
        Debug.LogFormat("Content loaded from disk. Version{{{0},{1}}}",
                        Content.Globals.GetString("CONTENT_FILE_VERSION"),
                        CoreContent.ContentParser.globalStrings["CONTENT_FILE_VERSION"]);
    }

}
