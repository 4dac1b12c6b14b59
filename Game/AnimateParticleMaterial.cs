/*
 * Points the shader animator at a ParticleSystem renderer's material, optionally copying it first
 * so only this renderer's material changes, then runs base Init.
 */
using UnityEngine;

public class AnimateParticleMaterial : AnimateShaderParametersImpl
{
	public ParticleSystem ps;
	public bool instantiate = true;


	void Awake()
	{
		Init();
	}
	
	public void Init()
	{
		if (ps) {
			var renderer = ps.GetComponent<ParticleSystemRenderer>();
			if (instantiate) {
				renderer.material = Instantiate(renderer.material);
			}
			_material = renderer.material;
		}
		base.Init();
	}
}
