/*
 * Replaces a placeholder object with the first asset of a downloadable bundle. Once all downloads
 * finish, it looks up the bundle name in the Globals table. It then reuses a loaded bundle or
 * downloads it, instantiates the asset and destroys the placeholder. The bundle is acquired when
 * applied and released when this component is destroyed.
 */
namespace Assets.Scripts.Menus {


using UnityEngine;
using System.Collections;



public sealed class DLCReplacePrefab : MonoBehaviour {

	[Tooltip("The object that will be replaced by the downloaded content.")]
	public GameObject replace		= null;
	[Tooltip("MetaGameContent/Globals Row name.")]
	public string rowName			= null;

	string url						= null;
	string replacement				= null;

	IEnumerator Start() {
		while (!Downloader.AllDownloaded) {
			yield return new WaitForSeconds(.1f);
		}
		
		replacement = Lanes.Content.Globals.Get(rowName);

		// With no row value there is nothing to replace, so the component switches itself off and
		// the placeholder stays.
		if (string.IsNullOrEmpty(replacement)) {
			enabled = false;
			yield break;
		}

		url = AssetBundleManager.HomeURL + replacement;

		AssetBundle ab = AssetBundleManager.GetAssetBundle(url, Version);
		if (ab == null) {
			yield return StartCoroutine(AssetBundleManager.DownloadAssetBundle(url, Version));
			ApplyBundle( AssetBundleManager.GetAssetBundle(url, Version));
		}
		else {
			ApplyBundle(ab);
		}
	}
	
	void OnDestroy() {
		AssetBundleManager.Release(url, Version);
	}

	int Version {
		get {
			// Gives -1 with no bundle name, the listed version when the lowercased name is a key
			// in AssetBundles, and 1 otherwise.
			return !string.IsNullOrEmpty(replacement) ? Lanes.Content.AssetBundles.ContainsKey(replacement.ToLower()) ? Lanes.Content.AssetBundles[replacement.ToLower()].version : 1 : -1;
		}
	}

	void ApplyBundle(AssetBundle ab) {
		AssetBundleManager.Acquire(url, Version);

		GameObject replacement = null;
		if (replace != null && replace.transform.parent != null) {
			replacement = NGUITools.AddChild( replace.transform.parent.gameObject, ab.LoadAsset(ab.GetAllAssetNames()[0]) as GameObject );
		}
		else {
			replacement = Instantiate( ab.LoadAsset(ab.GetAllAssetNames()[0]) ) as GameObject;
		}
		
		if (replace != null) {
			Destroy(replace);
		}
	}

}

} // /namespace Assets.Scripts.Menus
