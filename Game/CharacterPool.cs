using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Pools instances per resource path; an instance counts as free whenever it is inactive in the
/// hierarchy.
/// </summary>
public class CharacterPool
{
    // GameObjects by type, each contains a list of all it's instances
    private Dictionary<string, List<GameObject>> pool = new Dictionary<string, List<GameObject>>();

    //Get a GameObject from pool or create a new one
    // The prefab must be in a Resource folder
    public GameObject GetResource(string path)
    {        
        // Each path is keyed by the path string, so the same prefab loaded by two spellings gets
        // two lists.
        if (pool.ContainsKey(path))
        {
            GameObject unused = FindInPool(path);
            if (unused != null)
            {
                // this particle system could have loop enabled which
                // would prevent global particle system pause to work correctly
                ParticleSystem[] particleSystems = unused.GetComponentsInChildren<ParticleSystem>(true);
                foreach (var ps in particleSystems)
                {
                    ps.Stop();
                    // Simulating zero time with restart rewinds the system so it does not resume
                    // mid-effect.
                    ps.Simulate(0f, false, true);
                }
                // Children are reset before the root is activated so they come back in their
                // original states.
                RestorePoolState[] activeState = unused.GetComponentsInChildren<RestorePoolState>(true);
                foreach (var item in activeState)
                {
                    item.Reset();
                }
                
                // removes all childs added before the object was put in the pool
                foreach (var item in unused.GetComponentsInChildren<Transform>(true).Where(t => !t.gameObject.GetComponent<RestorePoolState>()))
                {
                    Object.Destroy(item.gameObject);
                }
                unused.SetActive(true);
                return unused;
            }
        }

        // Reached both for an unknown path and for a path whose instances are all in use; a new
        // instance is created and pooled.
        Debug.LogWarning($"Unable to find object '{path}' in pool, maybe we're using too many units?");
                  

        return Instantiate(path);
    }

    // Add a new inactive instance to the pool
    public GameObject Add(string path)
    {
        // The instance is also registered in the pool, so deactivating it here makes it
        // immediately available.
        GameObject component = Instantiate(path);
        if (component != null)
        {
            component.SetActive(false);
        }

        return component;
    }

    private GameObject FindInPool(string path)
    {
        List<GameObject> list = pool[path];

        if (list == null)
        {
            return null;
        }

        for (int i = 0; i < list.Count; i++)
        {
            GameObject component = list[i];
            // activeInHierarchy is false under an inactive parent too, so such an object is also
            // treated as free.
            if (!component.activeInHierarchy)
            {
                return component;
            }
        }

        return null;
    }

    private GameObject Instantiate(string path)
    {
        Object resource = Resources.Load(path);

        if (resource == null)
        {
            Debug.LogWarning($"Couldn't find resource {path}");
            // Callers get null when the resource is missing, and nothing is added to the pool.
            return null;
        }

        GameObject result = Object.Instantiate(resource) as GameObject;
        Transform[] childTransforms = result.GetComponentsInChildren<Transform>(true);
        foreach (Transform transform in childTransforms)
        {
            // Records each object's own active flag so it can be reapplied when the instance is
            // reused.
            RestorePoolState childState = NGUITools.AddMissingComponent<RestorePoolState>(transform.gameObject);
            childState.activeSelf = transform.gameObject.activeSelf;
        }

        if (!pool.ContainsKey(path))
        {
            List<GameObject> list = new List<GameObject>();
            pool.Add(path, list);
        }
        pool[path].Add(result);
        return result;
    }
}
