/*
 * Each frame copies parameter values from otherAnimator onto the Animator found on this object or
 * its children. Start matches the parameters that exist in both controllers with the same name and
 * type, and only those are copied.
 */
using UnityEngine;
using System.Linq;

public class CopyAnimator : MonoBehaviour
{
	public Animator otherAnimator;
	public bool resetTriggers = true;

	private Animator animator;
	private ParamData[] paramData;
	internal struct ParamData
	{
		internal AnimatorControllerParameterType type;
		internal int hash;
	}

	void Start()
	{
		SetAnimator();
	}

	void SetAnimator()
	{
		if(!animator)
		{
			animator = GetComponentInChildren<Animator>();
		}

		if(animator && otherAnimator)
		{
			// Equal names hash equally, so the source nameHash addresses the same parameter on
			// both animators.
			paramData = otherAnimator.parameters
				.Join(animator.parameters, a => new { a.type, a.name }, b => new { b.type, b.name },
					(a, b) => new ParamData { type = a.type, hash = a.nameHash })
					.ToArray();
		}
	}

	void Update()
	{	
		if(animator && otherAnimator)
		{
			foreach(ParamData param in paramData)
			{
				switch(param.type)
				{
				case AnimatorControllerParameterType.Bool:
					animator.SetBool(param.hash, otherAnimator.GetBool(param.hash));
					break;
				case AnimatorControllerParameterType.Trigger:
					// A set trigger reads as true through GetBool. Unset triggers are reset here
					// unless resetTriggers is off.
					if(otherAnimator.GetBool(param.hash))
					{
						animator.SetTrigger(param.hash);
					}
					else if(resetTriggers)
					{
						animator.ResetTrigger(param.hash);
					}
					break;
				case AnimatorControllerParameterType.Int:
					animator.SetInteger(param.hash, otherAnimator.GetInteger(param.hash));
					break;
				case AnimatorControllerParameterType.Float:
					animator.SetFloat(param.hash, otherAnimator.GetFloat(param.hash));
					break;
				}
			}
		}
	}
}
