/*
 * Builds an identifier for an Android device and returns it passed through MD5Hash.getMd5Hash
 * rather than raw. It reads the secure ANDROID_ID setting first, then falls back to the wlan0
 * address with colons removed. If the result is on the blacklist, it tries the advertising id, and
 * failing that a random 20-character string kept in PlayerPrefs, so later calls return the same
 * value.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class AndroidDeviceId {
	
	private const string ALTERNATIVE_ANDROID_ID = "ALTERNATIVE_ANDROID_ID";
	
	static List<string> blacklist = new List<string>
	{
		"E78FFE4C50967B89", //Samsung Galaxy Note 8 Simulator
		"15742E48457C04D4", //Genymotion
		"00000000000000000000000000000000",
		"000000000000",
		"020000000000"
	};

	public static string generateDeviceUniqueIdentifier() {
		string deviceID = string.Empty;
		
		AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
		
		AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
		string android_id = secure.GetStatic<string>("ANDROID_ID");
		AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
		deviceID = secure.CallStatic<string>("getString", contentResolver, android_id);
		if (deviceID == null) deviceID = String.Empty;
		
		if (deviceID == String.Empty)
		{
			// If reading the address file throws, this default is kept, and it is itself a
			// blacklist entry, so the later fallbacks run.
			string mac = "00000000000000000000000000000000";
			try {
				StreamReader sr = new StreamReader("/sys/class/net/wlan0/address");
				mac = sr.ReadLine();
				sr.Close();
			} catch (Exception) {}
			deviceID = mac.Replace(":", String.Empty);
		}
		
		// The check uses the upper-cased id, so a lower-case id still matches the upper-case
		// entries.
		if (blacklist.Contains(deviceID.ToUpper()))
		{
			deviceID = String.Empty;
			try
			{
				AndroidJavaClass adInfoCls = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
				AndroidJavaObject adInfo = adInfoCls.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);
				deviceID = adInfo.Call<string>("getId").ToString();
			}
			catch (Exception)
			{
			}
			
			// Reached when the advertising id lookup threw or returned empty.
			if (String.IsNullOrEmpty(deviceID))
			{
				if (PlayerPrefs.HasKey(ALTERNATIVE_ANDROID_ID))
				{
					deviceID = PlayerPrefs.GetString(ALTERNATIVE_ANDROID_ID);
				}
				else
				{
					deviceID = Cryptography.GetRandomAlphanumericString( 20);
					PlayerPrefs.SetString(ALTERNATIVE_ANDROID_ID, deviceID);
					PlayerPrefs.Save();
				}
			}			
		}
		
		return MD5Hash.getMd5Hash(deviceID);
	}
}
