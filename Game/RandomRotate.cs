/*
 * Eases the object toward a random rotation, choosing a new target at the start and every
 * rotateEverySecond seconds.
 */
using System;
using UnityEngine;

[Serializable]
public partial class RandomRotate : MonoBehaviour
{
    public RandomRotate()
    {
        rotateEverySecond = 1;
    }

    public virtual void Start()
    {
        randomRot();
        InvokeRepeating("randomRot", 0, rotateEverySecond);
    }

    public virtual void Update()
    {
        // Because lerpCounter counts frames, the blend factor grows each frame; at 60 fps it nears
        // 1 after about 60 frames, ending the ease.
        transform.rotation = Quaternion.Lerp(transform.rotation, rotTarget, lerpCounter * Time.deltaTime);
        lerpCounter++;
    }

    public virtual void randomRot()
    {
        rotTarget = UnityEngine.Random.rotation;
        rotCache = transform.rotation;
        lerpCounter = 0;
    }

    public virtual void Main()
    {
    }
}
