/*
 * Wraps an arrow prefab loaded from Resources whose particle system marks a character as a hint
 * target. SetHintState lazily parents the arrow to the character's anchor, shows or hides it, and
 * restarts the particles whenever the state changes.
 */
using UnityEngine;

public class HintTarget
{
    public enum TargetState { Disabled, Single, Multiple };

    private ParticleSystem particle;
    private TargetState prevState;
    private GameObject hintTarget;
    private Transform parent;
    private bool isInit;
    private string name;

    public HintTarget(GameObject parentObj)
    {
        // Stored before CreateArrow, which puts it in the arrow's name.
        this.name = parentObj.name;

        CharacterUI parentLocation = parentObj.GetComponent<CharacterUI>();

        CreateArrow();

        parent = (parentLocation != null) ? parentLocation.anchorPoint : parentObj.transform;
    }

    public void SetHintState(TargetState state, Color? color)
    {
        // Unity's null check is true once the arrow is destroyed, so a new one is built, and
        // CreateArrow's isInit reset makes the next block reparent it.
        if(!hintTarget)
        {
            CreateArrow();
        }

        if (!isInit)
        {
            hintTarget.transform.SetParent(parent);
            hintTarget.transform.localPosition = Vector3.zero;
            isInit = true;
        }

        hintTarget.gameObject.SetActive(!(state == TargetState.Disabled));

        if(particle)
        {
            if (color.HasValue)
            {
                particle.startColor = color.Value;
            }

            if(prevState != state)
            {
                prevState = state;
                
                particle.Stop();

                if (state != TargetState.Disabled)
                {
                    // Restarts the system from time zero so particles from the old state don't
                    // linger.
                    particle.Simulate(0, false, true);
                    particle.Play();
                }
            }
        }
    }

    private void CreateArrow()
    {
        hintTarget = Object.Instantiate(Resources.Load("Hints/ArrowTarget")) as GameObject;
        hintTarget.name = "ArrowTarget (" + name + ")";
        particle = hintTarget.GetComponentInChildren<ParticleSystem>();

        hintTarget.SetActive(false);
        isInit = false;
    }
}
