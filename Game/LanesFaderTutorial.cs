/*
 * Adds a RageGroup in Awake and pulses its opacity between 0.25 and 0.75, peaking every half pi
 * seconds of level time.
 */
using UnityEngine;

public class LanesFaderTutorial : MonoBehaviour
{
    private RageGroup rageGroup;

    private void Awake()
    {
        rageGroup = gameObject.AddComponent<RageGroup>();
        rageGroup.OpacityMult = 0.0f;
    }

    private void Update()
    {
        rageGroup.OpacityMult = 0.25f + 0.5f * Mathf.Abs( Mathf.Sin( Time.timeSinceLevelLoad * 2f ) );
    }
}
