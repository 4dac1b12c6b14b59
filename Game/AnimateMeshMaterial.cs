/*
 * Animates a MeshRenderer's material, first copying it when instantiate is set and sharing that
 * copy with slaveMeshes, before base setup records the original values.
 */
using UnityEngine;

public class AnimateMeshMaterial : AnimateShaderParametersImpl
{
	public MeshRenderer mesh;
	public MeshRenderer[] slaveMeshes;
	public bool instantiate = true;

	void Awake()
	{
		if (mesh) {
			if (instantiate) {
				mesh.material = Instantiate(mesh.material);
			}
			_material = mesh.material;
		}
		if (instantiate) {
			foreach (var itr in slaveMeshes) {
				itr.material = _material;
			}
		}
		base.Awake();
	}
}
