using UnityEngine;
using System.Collections.Generic;

public class LockObjectInput : MonoBehaviour {

    /// <summary>
    /// Holds each child collider's enabled flag from before locking, so that Unlock can restore it.
    /// It is emptied after each restore.
    /// </summary>
    Dictionary<Collider, bool> originalState = new Dictionary<Collider, bool>();

    public bool Locked {
        set {
            if (value) {
                // Undoes any earlier lock first. Without this, locking twice would throw on
                // duplicate keys in Add, and it would record states that were already disabled.
                Unlock();

                var children = gameObject.GetComponentsInChildren<Collider>();
                foreach (var child in children) {
                    originalState.Add(child, child.enabled);
                    child.enabled = false;
                    var button = child.GetComponent<UIButton>();
                    if (button) {
                        button.isEnabled = false;
                    }
                }
            } else {
                Unlock();
            }
        }
    }

    void Unlock() {
        // Gives the collider and any UIButton back their recorded flag, so a collider that was
        // disabled before locking stays disabled.
        foreach (var item in originalState) {
            item.Key.enabled = item.Value;
            var button = item.Key.GetComponent<UIButton>();
            if (button) {
                button.isEnabled = item.Value;
            }
        }
        originalState.Clear();
    }
}
