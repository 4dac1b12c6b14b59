/*
 * Serializable, inspector-editable settings for how an attack looks and sounds: the hit prefab and
 * sound, the projectile prefab and its minimum distance, the ground effect and where it spawns,
 * and the anchors and tracking lists. It has no behaviour of its own. The two enums choose the
 * ground-effect spawn point and the hit anchor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lanes;

[Serializable]
public class AttackData
{
    public enum GroundEffectPosition
    {
        Self, Position, BestTarget
    }

    public enum HitAnchor
    {
        AnchorHit, AnchorFX, AnchorHead, AnchorExtra
    }

    public bool hitUseScale;

    public bool hitRotationIndependent;

    public AudioClip hitSound;

    public AudioSource hitAudioSource;

    public GameObject hit;

    public GameObject projectile;

    public float minimumProjectileDistance;

    public GameObject groundEffect;

    /// <summary>
    /// Unless an asset overrides it, the ground effect spawns at the best target.
    /// </summary>
    public GroundEffectPosition spawnGroundEffectPosition = GroundEffectPosition.BestTarget;

    public bool spawnGroundEffectOnAllTargets;

    /// <summary>
    /// This is the only bool that defaults to true besides hitFxEndsWithModifier.
    /// </summary>
    public bool spawnProjectileOnCharge = true;

    public Transform anchor;

    public Transform anchorAlt;

    public AudioClip projectileSound;

    public string chargeEffect;

    public List<TrackTransform> trackHitAnchor;

    public List<LookAtTransform> lookAtHitAnchor;

    public bool losePermanentEffect;

    [Comment("From metacontent"), ReadOnly]
    public string HitEffect;
    public bool hitFxEndsWithModifier = true;
    public HitAnchor hitAnchor;
}
