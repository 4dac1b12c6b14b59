using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the open panels in the order they were enabled: a panel joins the top of the stack when
/// it is enabled and leaves it when disabled. Every change raises OnStackChanged, so a panel can
/// show things (particles…) only while it is the top-most one.
/// </summary>
public class PanelStack : MonoBehaviour
{
	static readonly List<PanelStack> stack = new List<PanelStack>();

	public static event Action OnStackChanged;

	void OnEnable()
	{
		stack.Remove(this);
		stack.Add(this);
		RaiseStackChanged();
	}

	void OnDisable()
	{
		if (stack.Remove(this))
		{
			RaiseStackChanged();
		}
	}

	static void RaiseStackChanged()
	{
		// Destroyed panels leave dead entries behind; they are dropped before listeners look.
		stack.RemoveAll(panel => !panel);
		if (OnStackChanged != null)
		{
			OnStackChanged();
		}
	}

	public bool IsTopMost()
	{
		stack.RemoveAll(panel => !panel);
		return stack.Count > 0 && stack[stack.Count - 1] == this;
	}
}
