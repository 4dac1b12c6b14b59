/*
 * Drives a particle object's scale from a stored local scale combined with its ancestors' scales,
 * and on reset switches the particle system from Hierarchy to Local scaling.
 */
using UnityEngine;
using InGame.Utils;

[ExecuteInEditMode]
public class ParticleScaleFix : MonoBehaviour
{
	[Lanes.Comment("Set the particle scaling mode to 'Local' and use this as the actual local scale. It'll behave as hierarchy")]
	public Vector3 localScale = Vector3.one;

	void Reset()
	{
		localScale = transform.localScale;
		ParticleSystem ps = GetComponent<ParticleSystem>();
		if(ps && ps.scalingMode == ParticleSystemScalingMode.Hierarchy){
			ps.scalingMode = ParticleSystemScalingMode.Local;
		}
	}

	public Vector3 LossyScale
	{
		get {
			Vector3 ret = localScale;

			for(Transform ancestor = transform.parent; ancestor; ancestor = ancestor.parent)
			{
				var op = ancestor.GetComponent<ParticleScaleFix>();

				// Ancestors carrying this component contribute their stored localScale, not their
				// transform scale, because this component overwrites that transform scale every
				// frame.
				ret.Scale(op ? op.localScale : ancestor.localScale);
			}

			return ret;
		}
	}

	void Update()
	{
		transform.localScale = LossyScale.Sqrt();
	}
}
