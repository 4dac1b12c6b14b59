/*
 * Copies the assigned projector's material and animates that copy through the base class.
 */
using UnityEngine;

public class AnimateProjectorMaterial : AnimateShaderParametersImpl
{
	public Projector projector;

	void Awake()
	{
		if (projector) {
			projector.material = Instantiate(projector.material);
			_material = projector.material;
		}
		base.Awake();
	}
}
