/*
 * Holds a blue and a red GenericBar reference, with no behaviour of its own.
 */
using UnityEngine;

public class DoubleBar : MonoBehaviour
{
	public GenericBar blueBar;

	public GenericBar redBar;
}
