using UnityEngine;

// Script to restore the active state of an object when it is
// taken back from the pool
public class RestorePoolState : MonoBehaviour
{

    /// <summary>
    /// The active state captured when the instance was created, reapplied on reuse.
    /// </summary>
    internal bool activeSelf;

    internal void Reset()
    {
        // restore the original active state
        this.gameObject.SetActive(activeSelf);
    }
}
