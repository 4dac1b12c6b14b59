// Stand-in for RageGroup (RageSpline, Freakow): groups the RageSplines under it and holds their opacity multiplier; nothing is redrawn.
using UnityEngine;

public class RageGroup : MonoBehaviour
{
	public float OpacityMult = 1f;
}
