/*
 * Write-only property that shows or hides this GameObject through SetActive.
 */
using UnityEngine;

public class SetActiveProperty : MonoBehaviour
{
    public bool Active
    {
        set{
            gameObject.SetActive(value);
        }
    }
}
