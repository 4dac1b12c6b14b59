/*
 * Instantiates a prefab under a chosen ancestor of parent on the first click. Later clicks
 * reactivate that same instance instead of creating another.
 */
using UnityEngine;

/// <summary>
/// Add the specified GameObject as a child of the current parent.
/// </summary>
public class AddGameObjectOnClick : MonoBehaviour
{
	[Tooltip("The parent where the prefab will be instantiated.")]
	public Transform parent;

	[Tooltip("Parent 0 will instantiate in parent gameObject. Any bigger number will instance the prefab in the nth parent.")]
	public int findParentNum = 0;

	[Tooltip("The prefab that will be instantiated.")]
	public GameObject prefab;

	[System.NonSerialized]	public GameObject cached;
	
	void OnClick() { Go(); }
	
	public void Go ()
	{
		if (gameObject == null) return;
		
		if (cached != null)
		{
			cached.SetActive(true);
		}
		else
		{
			Transform trans = parent;

			// Climbs findParentNum levels above parent and stops early at the root. For example, 2
			// with parent A under B under C gives C, but if only B is above A it stops at B.
			for (int i = 0; i < findParentNum; i++)
			{
				if (trans.parent == null) break;
				trans = trans.parent;
			}
			cached = NGUITools.AddChild(trans.gameObject, prefab);
		}
	}
}
