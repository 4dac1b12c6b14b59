/*
 * Flies a projectile view toward its target each frame. It ends on arrival or after travelling
 * more than lane length plus 10, or moves on to the next queued leg. Setup takes a ProjectileData;
 * while one is active, further data are queued, and StartDestroy activates them in order. If the
 * target dies or disappears mid-flight, the projectile finishes at the last known hit position.
 * Deliberately orphaned data aim at a lane position instead. ProjectileData describes one leg,
 * built from a live target or a bare lane position.
 */
using CoreGame;
using InGame.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

internal class ProjectileController : MonoBehaviour
{
    private List<ProjectileData> chainData;
    internal ProjectileData data;

    private Vector3 initialPos;
    private float maxDistance = 0f;

    private bool started = false;

    public ProjectileController()
    {
        this.enabled = false;
    }

    void Start()
    {
        started = true;
    }

    void Update()
    {
        Vector3 targetHitPos = GetTargetHitPos();
        Vector3 stepMov;

        // On the first frame the target is found orphaned, the flag latches and this step heads to
        // deadTargetPos without arrival checks. From the next frame, GetTargetHitPos returns that
        // point and the normal arrival logic applies.
        if(!gotoDeadTargetPos && !data.deliberateOrphan && IsOrphan())
        {
            gotoDeadTargetPos = true;
            var diffVec3 = deadTargetPos - this.transform.position;
            stepMov = diffVec3.normalized * Math.Abs(data.speed) * Time.deltaTime;
        }
        else
        {
            var diffVec3 = targetHitPos - this.transform.position;
            stepMov = diffVec3.normalized * Math.Abs(data.speed) * Time.deltaTime;
            // Within sqrt(0.5), about 0.71 units, the projectile counts as arrived.
            if (diffVec3.sqrMagnitude < 0.5f)
            {
                this.StartDestroy();
            }
            else if (stepMov.sqrMagnitude > diffVec3.sqrMagnitude)
            {
                stepMov = diffVec3;
                this.StartDestroy();
            }
            else
            {
                var distance = this.transform.position - initialPos;
                // maxDistance is lane length plus 10, set in Setup and measured from the leg's
                // start.
                if (distance.sqrMagnitude > maxDistance*maxDistance)
                {
                    this.StartDestroy();
                }
            }
        }

        Vector3 next = this.transform.position + stepMov;

        this.transform.LookAt(next);

        // deadTargetPos is refreshed every frame while the target lives, so it holds the last
        // known hit point.
        if (!IsOrphan())
        {
            deadTargetPos = targetHitPos;
        }
        this.transform.position = next;
    }

    bool IsOrphan()
    {
        // Deliberate-orphan data have a null target, so the health check is short-circuited and
        // never dereferences the null gameTarget.
        return data.target == null || data.gameTarget.health <= 0;
    }

    private void StartDestroy()
    {
        if (this.chainData != null && this.chainData.Count > 0)
        {
            // Clearing data makes Setup treat the queued leg as active instead of queueing it
            // again. Setup also resets the start position and range for that leg.
            this.data = null;
            this.Setup(this.chainData[0]);
            chainData.RemoveAt(0);
        }
        else
        {
            // Projectiles carrying a Hook component are not auto-destroyed here.
            if (!this.gameObject.GetComponent<Hook>())
            {
                InGame.View.AutoDestroyOnProjectileImpact component = this.gameObject.AddMissingComponent<InGame.View.AutoDestroyOnProjectileImpact>();
                component.OnImpact();
            }
        }
    }

    Vector3 GetTargetHitPos()
    {
        var globals = GameManager.Instance.Globals;

        if(gotoDeadTargetPos)
        {
            return deadTargetPos;
        }

        if(data.deliberateOrphan)
        {
            return GameUtils.GetPosition(globals, data.posx, data.lane);
        }

        if (IsOrphan())
        {
            // Reached only on the frame the target is first found orphaned. Update then ignores
            // this point and steers to deadTargetPos.
            return this.transform.position + this.transform.forward * (globals.laneLength);
        }

        CharacterEffects component = data.target.GetComponent<CharacterEffects>();
        if (component != null && component.anchorTargetHit != null)
        {
            return component.anchorTargetHit.position;
        }
        return data.target.transform.position;

    }

    public void Setup(ProjectileData data)
    {
        if (!started) Start();

        // The first data become the active leg, and later calls queue behind it.
        if (this.data == null)
        {
            this.data = data;
            gotoDeadTargetPos = false;
        }
        else
        {
            if(this.chainData == null)
            {
                chainData = new List<ProjectileData>();
            }
            this.chainData.Add(data);
        }


        // Seeds the fallback point: the target's hit anchor or position while it lives, otherwise
        // the lane position.
        if(data.target && data.gameTarget.health > 0)
        {
            var effects = data.target.GetComponent<CharacterEffects>();
            if(effects != null && effects.anchorTargetHit != null)
            {
                deadTargetPos = effects.anchorTargetHit.position;
            }
            else
            {
                deadTargetPos = data.target.transform.position;
            }
        }
        else
        {
            deadTargetPos = GameUtils.GetPosition(GameManager.Instance.Globals, data.posx, data.lane);
        }
        
        
        this.enabled = true;
        this.initialPos = this.transform.position;
        this.maxDistance = GameManager.Instance.Globals.laneLength + 10.0f;
    }

    Vector3 deadTargetPos;
    bool gotoDeadTargetPos;
}

/// <summary>
/// One projectile leg. The first constructor aims at a live unit and copies its lane and posx. The
/// second aims at a bare lane position with no target and is marked deliberateOrphan. Speed comes
/// from the "speed" parameter, and Update uses its absolute value.
/// </summary>
class ProjectileData
{
    public ProjectileData(Common.ViewEventArgs args, GameObject origin, GameObject target, Common.GameObject gameTarget)
    {
        this.speed = args.parameters["speed"];
        this.origin = origin;
        this.lane = gameTarget.lane;
        this.posx = gameTarget.posx;
        this.target = target;
        this.gameTarget = gameTarget;
        this.deliberateOrphan = false;
        this.targetPos = target.transform.position;
    }

    public ProjectileData(Common.ViewEventArgs args, GameObject origin, int lane, float posx)
    {
        this.speed = args.parameters["speed"];
        this.origin = origin;
        this.lane = lane;
        this.posx = posx;
        this.target = null;
        this.gameTarget = null;
        this.deliberateOrphan = true;
    }


    public float speed;
    public GameObject origin;
    public GameObject target;
    public Common.GameObject gameTarget;
    public int lane;
    public float posx;
    public bool deliberateOrphan;
    public Vector3 targetPos;

}
