/*
 * Animates the assigned material directly, without copying it, so every user of that material sees
 * the changes.
 */
using UnityEngine;

public class AnimateShaderParameters : AnimateShaderParametersImpl
{
    public Material material;
	
	void Awake()
	{
        _material = material;
		base.Awake();
	}
}
