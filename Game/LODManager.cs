/*
 * Each frame, walks the LOD levels in order, turns on the direct children of the first visible
 * renderer it finds, and turns off the children of every other renderer.
 */
using UnityEngine;

public class LODManager : MonoBehaviour
{
    LODGroup lodGroup;

    void Awake()
    {
        lodGroup = GetComponent<LODGroup>();
    }

    void Update(){
        if (lodGroup != null)
        {
            bool anyActive = true;
            LOD[] lods = lodGroup.GetLODs();
            for (int i = 0; i < lods.GetLength(0); i++)
            {
                LOD lod = lods[i];
                foreach (Renderer rend in lod.renderers)
                {
                    foreach (Transform obj in rend.gameObject.transform)
                    {
                        obj.gameObject.SetActive(anyActive && rend.isVisible);
                    }
                    // After the first visible renderer, anyActive stays false; for example, a
                    // hidden LOD0 and a visible LOD1 leave only LOD1's children active.
                    anyActive = anyActive && !rend.isVisible;
                }

            }
        }
    }

}
