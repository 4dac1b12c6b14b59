/*
 * Spins the object about the Y axis at one degree per second, independent of frame rate.
 */
using System;
using UnityEngine;

[Serializable]
public class RotateY : MonoBehaviour
{
    public virtual void Start()
    {
    }

    public virtual void Update()
    {
        float newY = transform.rotation.eulerAngles.y + 1 * Time.deltaTime;
        Quaternion rotation = transform.rotation;
        Vector3 eulerAngles = rotation.eulerAngles;
        eulerAngles.y = newY;
        // Quaternion is a struct, so the edited copy must be assigned back to transform.rotation.
        rotation.eulerAngles = eulerAngles;
        transform.rotation = rotation;
    }

    public virtual void Main()
    {
    }
}
