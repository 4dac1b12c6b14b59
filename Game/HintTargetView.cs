using UnityEngine;

/// <summary>
/// A unit view that can show the hint arrow over itself when a hint targets it.
/// </summary>
public interface HintTargetView
{
	void SetHintState(HintTarget.TargetState state, Color? color);
}
