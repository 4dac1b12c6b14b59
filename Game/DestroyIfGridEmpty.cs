/*
 * Destroys its own GameObject on the first frame the watched grid has no children.
 */
using UnityEngine;

public class DestroyIfGridEmpty : MonoBehaviour {

	public UIGrid grid;

	void Update() {
		if(grid.transform.childCount == 0) {
			Destroy(gameObject);
		}
	}
}
