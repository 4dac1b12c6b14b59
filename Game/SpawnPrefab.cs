/*
 * Instantiates prefab as a child of this GameObject on Awake, using NGUI's AddChild.
 */
using UnityEngine;

public class SpawnPrefab : MonoBehaviour
{
    public GameObject prefab;

    void Awake()
    {
        if (prefab)
        {
            NGUITools.AddChild(gameObject, prefab);
        }
    }
}
