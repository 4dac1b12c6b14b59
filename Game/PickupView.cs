/*
 * Drives a pickup's visual from simulation events. OnViewStart binds the model and places the
 * object at its lane position. OnViewBonusActivate records the claiming unit, and OnViewDeploy and
 * OnViewDestroyed advance the state. Update spins and moves the object according to that state.
 * After OnViewDestroyed, a coroutine deactivates the object once timeToDestroy seconds have
 * passed. The handlers with empty bodies take no action.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PickupView : MonoBehaviour, Common.ViewInterface
{
    public float timeToDestroy;

    /// <summary>
    /// The view events set this state and Update reads it. Each value fixes the spin speed and
    /// whether the object follows the claimer.
    /// </summary>
    private enum State
    {
        Waiting,
        Charged,
        Deployed,
        Dead
    }

    Common.GameObject model;
    GameManager gameManager;

    /// <summary>
    /// The lookup by gameObjectId may return nothing. In that case Update spins the pickup but
    /// leaves its position alone.
    /// </summary>
    GameObject claimer;
    /// <summary>
    /// When this is present, its anchorTargetHit is followed instead of the claimer's own position.
    /// </summary>
    CharacterEffects claimerFx;

    State state;

    private Common.Globals Globals
    {
        get { return gameManager.Globals; }
    }

    #region ViewInterface

    public void OnViewStart(Common.ViewEventArgs args)
    {
        if (gameManager == null) {
            gameManager = GameObject.FindObjectOfType<GameManager>();
        }
        model = args.target;
        transform.position = CoreGame.GameUtils.GetPosition(
            Globals, model.posx, model.lane);

        state = State.Waiting;
    }

    IEnumerator RemoveFromScene()
    {
        yield return new WaitForSeconds(timeToDestroy);
        gameObject.SetActive(false);
    }

    public void OnViewDestroyed(Common.ViewEventArgs args)
    {
        state = State.Dead;
        StartCoroutine(RemoveFromScene());
    }

    public void OnViewBonusActivate(Common.ViewEventArgs args)
    {
        state = State.Charged;
        claimer = CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);
        claimerFx = claimer ? claimer.GetComponent<CharacterEffects>() : null;
    }

    public void OnViewDeploy(Common.ViewEventArgs args)
    {
        state = State.Deployed;
    }

    public void OnViewCharge(Common.ViewEventArgs args)
    {
        // Reads the model, so OnViewStart must already have run.
        Debug.Log(string.Format("{0} deploys {1}",
            name, model.PowerupComponent.GetActivePowerup().id));
    }

    public void OnViewIdle(Common.ViewEventArgs args)
    {
    }

    public void OnViewAttack(Common.ViewEventArgs args)
    {
    }

    public void OnViewDamaged(Common.ViewEventArgs args)
    {
    }

    public void OnViewWalk(Common.ViewEventArgs args)
    {
    }

    public void OnViewStunnedBegin(Common.ViewEventArgs args)
    {
    }

    public void OnViewStunnedEnd(Common.ViewEventArgs args)
    {
    }

    public void OnViewTeleport(Common.ViewEventArgs args)
    {
    }

    public void OnViewShovedBegin(Common.ViewEventArgs args)
    {
    }

    public void OnViewShovedEnd(Common.ViewEventArgs args)
    {
    }

    public void OnViewProjectileAborted(Common.ViewEventArgs args)
    {
    }

    public void OnViewProjectile(Common.ViewEventArgs args)
    {
    }

    public void OnViewAttackIdle(Common.ViewEventArgs args)
    {
    }

    public void OnViewRideEnd(Common.ViewEventArgs args)
    {
    }

    public void OnViewEvadeBegin(Common.ViewEventArgs args)
    {
    }

    public void OnViewEvadeEnd(Common.ViewEventArgs args)
    {
    }

    public void OnViewStatModifierEnd(Common.ViewEventArgs args)
    {
    }

    public void OnViewSpawnedFrom(Common.ViewEventArgs args)
    {
    }

    #endregion

    public void OnRemoved()
    {
    }

    void Update()
    {
        float speed = 0f;

        switch (state)
        {
            // Speeds are degrees per second about the up axis. Negative values spin the other way.
            case State.Waiting: speed = 90f; break;
            case State.Charged:
                speed = 450f;
                
                if (claimer)
                {
                    // SpringLerp with strength 10 eases toward the target each frame instead of
                    // snapping, so the charged pickup glides onto the claimer.
                    transform.position = NGUIMath.SpringLerp(transform.position,
                        claimerFx ? claimerFx.anchorTargetHit.position : claimer.transform.position,
                        10f, Time.deltaTime);
                }

                break;
            case State.Deployed:
                speed = -90f;

                if (claimer)
                {
                    // Once deployed, the pickup is pinned to the claimer every frame.
                    transform.position = claimerFx
                        ? claimerFx.anchorTargetHit.position
                        : claimer.transform.position;
                }

                break;
            case State.Dead: speed = -90f; break;
        }

        // Rotation accumulates. At 450 with a 0.02 s frame, the pickup turns 9 degrees.
        transform.rotation *= Quaternion.AngleAxis(Time.deltaTime * speed, Vector3.up);
    }
}
