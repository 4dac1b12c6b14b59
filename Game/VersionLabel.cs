/*
 * Shows the client version in a label right away. It then waits frame by frame until Downloader
 * reports everything downloaded, and appends the content file version and then the core content
 * version, with no separator between the parts.
 */
using System;
using System.Collections;
using System.Linq;

using UnityEngine;

using InGame.Utils;

using static Lanes.CoreContent;


[ExecuteInEditMode]
public class VersionLabel : MonoBehaviour 
{
    public UILabel label;

	IEnumerator Start () 
    {
        label.text = ClientVersion();
        while (!Downloader.AllDownloaded)
        {
            yield return new WaitForEndOfFrame();
        }

        label.text += Lanes.Content.Globals.GetString("CONTENT_FILE_VERSION", string.Empty);

        string coreVersion;
        // A missing key leaves coreVersion null, and appending null adds nothing.
        Lanes.CoreContent.ContentParser.globalStrings.TryGetValue("CONTENT_FILE_VERSION", out coreVersion);
        label.text += coreVersion;
	}

    public static string ClientVersion()
    {
        string version = Application.version;
        if (version.Count(f => f == '.') > 2)
        {
            version = version.Substring(0, version.LastIndexOf("."));
        }
        return version;
    }

}
