// Stand-in for UIDrawCall (NGUI, Tasharen): the clipping kinds and the material a widget's draw call would hold; nothing is drawn, so no draw call is ever made.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping
	{
		None = 0,
		TextureMask = 1,
		SoftClip = 3,
		ConstrainButDontClip = 4,
	}

	public Material dynamicMaterial;
}
