using UnityEngine;

// The fields of RandomRotate, as its methods use them.
public partial class RandomRotate
{
    // Seconds between two new random targets.
    public float rotateEverySecond;

    private Quaternion rotTarget;

    private Quaternion rotCache;

    private float lerpCounter;
}
