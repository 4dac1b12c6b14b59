/*
 * Orders game objects by ascending gameObjectId. The container sorts its list with it after each
 * Add.
 */
using System.Collections.Generic;

namespace Common {
	internal class ObjectIdSort: IComparer<GameObject> {

		public ObjectIdSort() {}
		
		public int Compare(GameObject x, GameObject y) {
			if(x.gameObjectId > y.gameObjectId) return 1;
			else if(x.gameObjectId < y.gameObjectId) return -1;
			else return 0;
		}
	}
}
