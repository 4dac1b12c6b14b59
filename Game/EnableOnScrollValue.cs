/*
 * Each frame, activates or enables the listed objects, behaviours, colliders and buttons only
 * while the scroll view's drag amount meets both axis limits, and turns them off otherwise.
 */
using UnityEngine;
using System.Linq;
using InGame.Utils;

public class EnableOnScrollValue : MonoBehaviour 
{
	public enum Limit { None, Lower, LowerOrEqual, Greater, GreaterOrEqual }

	public GameObject[] setActive;
	public Behaviour[] setEnabled;
	public Collider[] setCollidersEnabled;
	public UIButton[] setButtonsEnabled;
	
	public UIScrollView scroll;
	public float xLimit;
	public Limit xLimitType;
	public float yLimit;
	public Limit yLimitType;
	
	/// <summary>
	/// Runs when the component is reset in the editor, and an already assigned scroll is kept.
	/// </summary>
	void Reset()
	{
		if(!scroll)
		{
			scroll = GetComponent<UIScrollView>() ?? GetComponentInChildren<UIScrollView>();
		}		
	}

	void Update () 
	{
		if(scroll)
		{
			float amountX, amountY;
			scroll.GetDragAmount(out amountX, out amountY);
			
			// State starts true and each axis can only clear it, while None leaves that axis
			// unchecked. For example, Greater 0.9 with amountX 0.95 and y set to None gives true.
			bool state = true;
			switch(xLimitType)
			{
			case Limit.Lower:
				state &= amountX < xLimit; break;
			case Limit.Greater:
				state &= amountX > xLimit; break;
			case Limit.LowerOrEqual:
				state &= amountX <= xLimit; break;
			case Limit.GreaterOrEqual:
				state &= amountX >= xLimit; break;
			}
			
			switch(yLimitType)
			{
			case Limit.Lower:
				state &= amountY < yLimit; break;
			case Limit.Greater:
				state &= amountY > yLimit; break;
			case Limit.LowerOrEqual:
				state &= amountY <= yLimit; break;
			case Limit.GreaterOrEqual:
				state &= amountY >= yLimit; break;
			}
			
			// Where skips unassigned or destroyed entries.
			foreach (var collider in setCollidersEnabled.Where(o => o)) 
			{
				collider.enabled = state;
			}

			foreach (var button in setButtonsEnabled.Where(o => o))
			{
				button.isEnabled = state;
			}
			
			foreach (var behaviour in setEnabled.Where(o => o)) 
			{
				behaviour.enabled = state;
			}

			foreach (var go in setActive.Where(o => o))
			{
				go.SetActive(state);
			}
		}
	}
}
