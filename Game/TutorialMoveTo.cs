/*
 * Moves this object from a start point toward one target, or along a list of targets, over time,
 * with delays before and after and optional looping. With a list, the path is split evenly into
 * segments and the targetTransform field is overwritten with the current segment's end. With no
 * target, the object stays at the start point.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialMoveTo : MonoBehaviour
{
    public Transform startTransform;
    public Transform targetTransform; 
    public float     time;
    public bool      loop;
    public float     startDelay;
    public float     endDelay;
    Vector3          startPos;
    Vector3          targetPos;
    float            totalTime = 0;
    float            timer    = 0f;
    public List<Transform> targetTransforms;

    void Start()
    {
        startPos  = transform.position;
        totalTime = startDelay + time + endDelay;
    }

    void Update()
    {
        totalTime = startDelay + time + endDelay;
        if (startTransform)
        {
            startPos = startTransform.position;
        }
        if (targetTransform || (targetTransforms != null && targetTransforms.Count > 0))
        {
            timer += Time.deltaTime;
            // The timer also counts the start delay, so step is 0 during that delay and 1 during
            // the end delay.
            float step  = Mathf.Clamp01((timer - startDelay) / time);
            Vector3 fromPos = startPos;
            if (targetTransforms != null && targetTransforms.Count > 0)
            {
                int transformsCount = targetTransforms.Count;
                // For example, 3 targets at step 0.5 give index 1, moving from targets[0] to
                // targets[1] with local step 0.5; step 1 clamps to index 2 with local step 1.
                int   transformIndex = Mathf.Min(Mathf.FloorToInt(transformsCount * step), transformsCount - 1);
                if (transformIndex > 0)
                {
                    fromPos = targetTransforms[transformIndex - 1].position;
                }
                targetTransform = targetTransforms[transformIndex];
                step            = transformsCount * step - transformIndex;
            }
            targetPos       = targetTransform.position;
            transform.position = Vector3.Lerp(fromPos, targetPos, step);
            if (timer > totalTime && loop)
            {
                timer = 0f;
            }
        }
        else {
            transform.position = startPos;
        }
    }

    public void AddTarget(Transform targetTransform)
    {
        if (targetTransforms == null)
        {
            targetTransforms = new List<Transform>();
        }
        if (targetTransform == null)
        {
            // A null argument clears the list.
            targetTransforms.Clear(); 
        }
        else {
            targetTransforms.Add(targetTransform);
        }
    }
}
