// Stand-in for AssetBundleManager (Unity's asset bundle sample, as the game calls it): nothing is downloaded; a bundle is available only when the host has registered it for its URL and version, and the users' holds on it are counted.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class AssetBundleManager
{
	class BundleRef
	{
		public AssetBundle bundle;
		public int version;
		public int references;
	}

	/// <summary>Where the bundles would be downloaded from; a bundle's URL is this plus its name.</summary>
	public static string HomeURL = "assetbundles/";

	static readonly Dictionary<string, BundleRef> bundles = new Dictionary<string, BundleRef>();

	/// <summary>The host's part: makes a bundle available at that URL and version.</summary>
	public static void Register(string url, int version, AssetBundle bundle)
	{
		bundles[url] = new BundleRef { bundle = bundle, version = version };
	}

	/// <summary>A new run of the engine: no bundle registered.</summary>
	internal static void Reset()
	{
		bundles.Clear();
	}

	/// <summary>The registered bundle of that URL and version, or null.</summary>
	public static AssetBundle GetAssetBundle(string url, int version)
	{
		BundleRef entry;
		return url != null && bundles.TryGetValue(url, out entry) && entry.version == version ? entry.bundle : null;
	}

	/// <summary>Nothing is downloaded: ends at once, and only a registered bundle is then available.</summary>
	public static IEnumerator DownloadAssetBundle(string url, int version)
	{
		yield break;
	}

	/// <summary>
	/// Fills url and version for the bundle named by the text before any '/' of name (version 1 unless
	/// the host registered another), then calls back with the bundle, or null when it is not available.
	/// </summary>
	public static void FetchAssetBundle(MonoBehaviour owner, string name, Action<AssetBundle> callback, ref string url, ref int version)
	{
		string bundleName = name.Split('/')[0].ToLower();
		url = HomeURL + bundleName;
		BundleRef entry;
		version = bundles.TryGetValue(url, out entry) ? entry.version : 1;
		if (callback != null)
			callback(GetAssetBundle(url, version));
	}

	public static void Acquire(string url, int version)
	{
		BundleRef entry;
		if (url != null && bundles.TryGetValue(url, out entry) && entry.version == version)
			entry.references++;
	}

	public static void Release(string url, int version)
	{
		BundleRef entry;
		if (url != null && bundles.TryGetValue(url, out entry) && entry.version == version && entry.references > 0)
			entry.references--;
	}
}
