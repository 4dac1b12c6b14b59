/*
 * Serializable data only: StateEvent names a function to call at a normalized state time with
 * parameters, and AnimEffects carries these events plus clip import and export settings.
 */
using UnityEngine;

[System.Serializable]
public class StateEvent
{
	public float normalizedTime;
	public string functionName;
	
	public int intParameter;
	public float floatParameter;
	public string stringParameter;
	public Object objectParameter;
}

public class AnimEffects : StateMachineBehaviour
{
	public bool isImported;
	public string sourceClip;
	public bool toExport;
	public AnimationClip targetClip;
	
	public StateEvent[] stateEvents;
}
