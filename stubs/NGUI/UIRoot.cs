// Stand-in for UIRoot (NGUI, Tasharen): the root of a UI hierarchy; it scales nothing here.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}
