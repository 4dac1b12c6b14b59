using System.Collections.Generic;
using UnityEngine;

namespace InGame.Utils
{
	/// <summary>
	/// Reuses instances of one prefab. Get hands out a free instance (or a new one) under the given
	/// name; Return and ReturnAll give instances back, parented under the pool again. Callers decide
	/// which instances are active.
	/// </summary>
	public class GameObjectPool : MonoBehaviour
	{
		public GameObject prefab;

		private List<GameObject> used = new List<GameObject>();
		private List<GameObject> free = new List<GameObject>();

		public IEnumerable<GameObject> Used
		{
			get { return used; }
		}

		public IEnumerable<GameObject> Free
		{
			get { return free; }
		}

		public GameObject Get(string name)
		{
			GameObject go;
			if (free.Count > 0)
			{
				go = free[free.Count - 1];
				free.RemoveAt(free.Count - 1);
			}
			else
			{
				go = Instantiate(prefab, transform);
			}
			go.name = name;
			used.Add(go);
			return go;
		}

		public void Return(GameObject go)
		{
			if (!used.Remove(go))
				return;
			go.transform.SetParent(transform, false);
			free.Add(go);
		}

		public void ReturnAll()
		{
			foreach (var go in used.ToArray())
			{
				Return(go);
			}
		}
	}
}
