/*
 * Limits which child BoxColliders under this object take input during a tutorial. The setters only
 * record the lock state and mark it dirty, and the next Update re-scans the colliders and enables
 * or disables each one. Locking all disables every collider. Otherwise an empty locked list
 * enables all colliders, and a non-empty list enables only colliders on or under a locked
 * transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialLockInput : MonoBehaviour
{
    static float    UNLOCK_TIME = 3f;
    BoxCollider[] colliders;
    bool      lockedAll = false;
    bool      isDirty = false;
    bool      isClickDown = false;
    float     unlockTime = 0f;
    List<Transform> lockedTransforms = new List<Transform>();

    void Update()
    {
        if (colliders == null)
        {
            colliders = GetComponentsInChildren<BoxCollider>(true);
        }
        if (isDirty) // << this it slow
        {
            colliders = GetComponentsInChildren<BoxCollider>(true);
            isDirty   = false;
            foreach (BoxCollider bc in colliders)
            {
                if (bc == null)
                {
                    continue;
                }
                if (lockedAll)
                {
                    bc.enabled = false;
                }
                else if (lockedTransforms.Count == 0 || lockedTransforms.Contains(bc.transform)) {
                    bc.enabled = true;
                }
                else if (IsChildOfLocked(bc.transform))
                {
                    bc.enabled = true;
                }
                else {
                    bc.enabled = false;
                }
                // Enabled colliders that carry a UIButton have their visual state reset to Normal
                // at once.
                if (bc.enabled)
                {
                    var button = bc.gameObject.GetComponent<UIButton>();
                    if (button != null)
                    {
                        button.SetState(UIButtonColor.State.Normal, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks up from the target and stops with false at this object's own transform;
    /// Transform.IsChildOf also counts the transform itself as a match.
    /// </summary>
    bool IsChildOfLocked(Transform target)
    {
        if (lockedTransforms.Count == 0 || target == transform)
        {
            return false;
        }
        foreach (Transform trans in lockedTransforms)
        {
            if (target.IsChildOf(trans))
            {
                return true;
            }
        }
        return IsChildOfLocked(target.parent);
    }

    public bool LockedAll {
        get {
            return lockedAll;
        }
        set {
            lockedAll = value;
            isDirty   = true;
        }
    }

    /// <summary>
    /// Passing null clears all locks. A new object is added to the list, so several objects can be
    /// unlocked at once, and duplicates are ignored.
    /// </summary>
    public void SetLockedObject(GameObject lockedObject)
    {
        if (lockedObject == null)
        {
            if (lockedTransforms.Count > 0)
            {
                lockedTransforms.Clear();
                isDirty = true;
            }
        }
        else if (!lockedTransforms.Contains(lockedObject.transform))
        {
            lockedTransforms.Add(lockedObject.transform);
            isDirty = true;
        }
    }
}
