using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lookups in an object's hierarchy.
/// </summary>
public static class GameObjectExtensions
{
	/// <summary>
	/// The first object named name below go, nearest levels first (its children, then their
	/// children...); null when there is none.
	/// </summary>
	public static GameObject GetChildByName(this GameObject go, string name)
	{
		var level = new Queue<Transform>();
		level.Enqueue(go.transform);
		while (level.Count > 0)
		{
			Transform parent = level.Dequeue();
			foreach (Transform child in parent)
			{
				if (child.name == name)
				{
					return child.gameObject;
				}
				level.Enqueue(child);
			}
		}
		return null;
	}
}
