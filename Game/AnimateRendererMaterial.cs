/*
 * Works on any Renderer: it optionally copies the material, shares the result with slaveMeshes
 * when instantiate is set, and exposes Init so setup can run outside Awake.
 */
using UnityEngine;

public class AnimateRendererMaterial : AnimateShaderParametersImpl
{
	public Renderer mesh;
	public Renderer[] slaveMeshes;
	public bool instantiate = true;

	void Awake()
	{
		Init();
	}
	
	public void Init()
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
		base.Init();
	}
}
