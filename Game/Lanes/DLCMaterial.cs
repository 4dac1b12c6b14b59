/*
 * Copies the main texture of a material loaded from an asset bundle onto every child
 * SkinnedMeshRenderer, inactive ones included. Start fetches the bundle named by materialName, and
 * ApplyMaterial acquires it. OnDestroy releases the bundle only if one was acquired.
 */
using UnityEngine;

namespace Lanes
{
	public class DLCMaterial : MonoBehaviour
	{
		public string materialName;

		string url;
		int version;
		bool gotAsset;

		void Start()
		{
			if (string.IsNullOrEmpty(materialName))
			{
				Debug.LogError(name + ".DLCMaterial needs a material name.");

				Destroy(this);
				return;
			}

			AssetBundleManager.FetchAssetBundle(this, materialName, (bundle) => ApplyMaterial(bundle), ref url, ref version);
		}

		void OnDestroy()
		{
			if (gotAsset) AssetBundleManager.Release(url, version);

			gotAsset = false;
			url = string.Empty;
			version = 0;
		}

		void ApplyMaterial(AssetBundle bundle)
		{
			if (bundle == null) return;

			gotAsset = true;
			AssetBundleManager.Acquire(url, version);

			try
			{
				// The asset name is the part after the first '/'. For example, "a/b" loads "b".
				// Any exception is swallowed, leaving the renderers unchanged.
				var material = GameObject.Instantiate(bundle.LoadAsset(materialName.Split('/')[1])) as Material;

				foreach (var smr in gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true))
				{
					smr.material.mainTexture = material.mainTexture;
				}
			}
			catch (System.Exception)
			{

			}
		}
	}
}
