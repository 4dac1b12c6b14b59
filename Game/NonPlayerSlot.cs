/*
 * Shows a non-player search result: the name and, when the result holds a nested picture.data.url,
 * an image from that URL. InitWithSearchResult must run before Start supplies the URL. Start
 * assigns a 128-pixel square placeholder texture at once, which is filled when the download
 * completes. Errors are logged and passed to an abort callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ServiceMessages;

public class NonPlayerSlot : MonoBehaviour 
{
	public UILabel label_name;
	public UITexture texture;

	private const int FACEBOOK_TEXTURE_SIZE = 128;

	private string picture_url;
	/// <summary>
	/// Cached so GetFBPic creates the texture and starts the download just once per slot.
	/// </summary>
	private Texture2D picFB = null;

	public void InitWithSearchResult( Dictionary<string, object> dict )
	{
		label_name.text = dict [ "name" ].ToString ();

		var picture = dict["picture"] as Dictionary<string, object>;
		if (picture != null) {
			var data = picture["data"] as Dictionary<string, object>;
			if (data != null)
			{
				picture_url = data ["url"].ToString ();
			}
		}
	}

	void Start()
	{
		Texture2D tex = GetFBPic( picture_url );
		if ( tex )
			texture.mainTexture = tex;
	}

	private Texture2D GetFBPic( string url )
	{
		if (picFB)
			return picFB;
		else
		{
			picFB = new Texture2D(FACEBOOK_TEXTURE_SIZE,FACEBOOK_TEXTURE_SIZE);

			StartCoroutine(FetchFBPic(picFB, url, delegate { AbortThisFBDownload(); }));

			return picFB;
		}
	}

	private IEnumerator FetchFBPic(Texture2D texture, string url,Action abortCallback)
	{
		WWW connection = new WWW(url);

		// Suspends the coroutine until the request finishes, whether it succeeds or fails.
		yield return connection;
		if (connection.error == null)
		{
			try
			{
				connection.LoadImageIntoTexture(texture);
			}
			catch (Exception e)
			{
				Debug.LogError("FetchFBPic exception: " + e.ToString());
				abortCallback.Invoke();
			}
		}
		else
		{
			Debug.LogError("FetchFBPic connection error: " + connection.error);
			abortCallback.Invoke();
		}
	}

	private void AbortThisFBDownload()
	{
	}

}
