/*
 * Plays timed material effects on a unit's renderers and keeps the material and shadow state
 * needed to restore them afterwards. A ViewEffect owns one main MeshEffect that swaps material
 * slot 0 of the unit's renderers, a fixed pool of overlay MeshEffects drawn on duplicated child
 * renderers, and an optional permanent MeshEffect. ApplyEffects resolves comma-separated names,
 * ApplyEffect optionally defers through a coroutine, and ApplyEffectImpl filters by team, spawns a
 * hit prefab and picks a slot by priority. Update must run each frame: it spawns delayed hit
 * prefabs, advances every active effect through its gradient and curve, and lists the effects that
 * ended in finishedFx. Shadow-tagged renderers get their own material copies, which effects tint
 * and ResetShadow restores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Common;
using InGame;
using InGame.Utils;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using GameObject = UnityEngine.GameObject;
using Component = UnityEngine.Component;

[DebuggerDisplay("{user.name}(ViewEffect)")]
public class ViewEffect
{
    /// <summary>
    /// Marks duplicated overlay renderers and child objects that must be left out of a duplicate;
    /// the comparisons lower-case both sides, so any casing matches.
    /// </summary>
    public const string OVERLAY_TAG = "MeshEffect.Overlay";
    /// <summary>
    /// Renderers carrying this tag are not driven as meshes; they only receive the effect's shadow
    /// material and colour.
    /// </summary>
    const string SHADOW_TAG = "MeshEffect.Shadow";

	UseViewEffectsData user;
    MeshEffect[] overlays;
    MeshEffect mesh;
    MeshEffect permanent;
    MeshAndOriginalMaterial[] shadows;
    /// <summary>
    /// Effects whose hit prefab waits for hitDelay; Update counts each entry down and spawns it
    /// once its time reaches zero.
    /// </summary>
    private List<HitFxPending> hitQueue = new List<HitFxPending>();
    /// <summary>
    /// Cleared at the start of every Update and then filled with the names of effects that ended
    /// during that call, so callers must read it after Update and before the next call.
    /// </summary>
    internal List<string> finishedFx = new List<string>();

	public ViewEffect( UseViewEffectsData user )
	{
	    this.user = user;
		// Unity's bool conversion is false for a null or destroyed component; in that case mesh,
		// overlays and shadows all stay null.
		if ( user )
		{
		    mesh = new MeshEffect();
		    // Collects every renderer that AllowsFx accepts, and stores each one's shared material
		    // as its original.
		    mesh.SetMeshes(user.gameObject);

            // The pool size is fixed by maxOverlays; each slot copies mesh's renderer list and
            // then builds its own duplicates.
            overlays = new MeshEffect[user.maxOverlays];
            for (int f = 0; f < overlays.Length; f++)
            {
                overlays[f] = new MeshEffect(true);
                overlays[f].SetupMeshes(mesh, user);
				// The active setter also disables the overlay's duplicated renderers, so the pool
				// starts invisible.
				overlays[f].active = false;
            }

            var shadowsApplied = user.gameObject.GetComponentsInChildren<Tags>()
                .Where(o =>
                {
                    var tags = o.GetComponent<Tags>();
                    return tags && tags.CheckCaseInsensitive(SHADOW_TAG);
                });
            // Each shadow-tagged object can contribute both a MeshRenderer and a
            // SkinnedMeshRenderer; missing ones are filtered out, and r.material gives the
            // renderer's own material instance, which becomes the restore target.
            shadows = shadowsApplied.SelectMany(
                t => LinqEx.Sequence<Renderer>(t.GetComponent<MeshRenderer>(), t.GetComponent<SkinnedMeshRenderer>()))
                .Where(o => o).Select(r => new MeshAndOriginalMaterial(r, r.material)).ToArray();

            // instance tagged shadow materials.
            foreach (var t in shadows)
            {
                var tName = t.originalMaterial.name;
                // Gives the renderer a further copy, so later tinting never touches the material
                // kept in originalMaterial; the name is cleaned so it matches that material's
                // name.
                t.renderer.material = Object.Instantiate(t.originalMaterial);
                t.renderer.material.name = tName.Replace(" (Instance)", string.Empty);
            }

		}
	}

    /// <summary>
    /// Re-reads the main mesh's current slot-0 materials first, because the permanent effect and
    /// every overlay then copy that array as their originals.
    /// </summary>
    internal void ResetOriginalMaterials()
    {
        mesh.ResetOriginalMaterials();
        if (permanent != null)
            permanent.SetOriginalMaterials(mesh);
        foreach (var o in overlays)
        {
            if (o != null)
                o.SetOriginalMaterials(mesh);
        }
    }

    /// <summary>
    /// Returns null when the renderer is not in the main mesh's list.
    /// </summary>
    internal Material GetOriginalMaterial(Renderer r)
    {
        return mesh.GetOriginalMaterial(r);
    }

    /// <summary>
    /// KillFx only flags effects as terminated, so they end at the next Update; the main mesh
    /// materials and all shadows, however, are restored here at once.
    /// </summary>
    public void Reset()
    {
        KillFx(0);
        if (mesh != null)
        {
            mesh.SetOriginalMaterials();
            mesh.ResetShadow();
        }

        foreach (var o in overlays.Where(fx => fx != null))
        {
            o.ResetShadow();
        }
    }

    /// <summary>
    /// Walks the queue backwards so RemoveAt does not skip entries. Example: hitDelay 0.5 with
    /// deltaTime 0.2 leaves 0.3, then 0.1, then -0.1, and the prefab spawns on the third call.
    /// </summary>
    public void Update(float deltaTime)
    {
        finishedFx.Clear();
        for (var i = hitQueue.Count - 1; i >= 0; i--)
        {
            hitQueue[i].timeLeft -= deltaTime;
            if (hitQueue[i].timeLeft <= 0)
            {
                var fx = hitQueue[i].fx;
                SpawnHitEffectImpl(fx);
                hitQueue.RemoveAt(i);
            }
        }

        // apply main fx
        if (mesh != null && mesh.active)
        {
            // When the main effect ends, the original slot materials and shadow materials are put
            // back.
            if ( !UpdateMeshEffect( mesh, deltaTime ) )
            {
                finishedFx.Add(mesh.fx.name);
                mesh.SetOriginalMaterials();
                mesh.ResetShadow();
            }
        }

        // apply overlays
	    foreach ( var o in overlays )
	    {
	        if ( o.active )
	        {
               // An overlay that ends has already been set inactive, which hides its duplicated
               // renderers, so only its shadows need restoring.
               if ( !UpdateMeshEffect(o, deltaTime) )
               {
                   o.ResetShadow();
                   finishedFx.Add(o.fx.name);
               }
	        }
	    }

        // apply permanents too fyi = ignores priority.
        if (permanent != null && permanent.active )
        {
            // A finished permanent effect is disposed; any overlay duplicates are destroyed, and
            // the next permanent apply rebuilds it because HasMeshes is then false.
            if ( !UpdateMeshEffect( permanent, deltaTime ) )
            {
                finishedFx.Add(permanent.fx.name);
                permanent.Dispose();
            }
        }
	}	

    /// <summary>
    /// Flags every slot playing the named effect as terminated; the union with mesh and permanent
    /// drops nulls and slots with no effect. With now set, Update(0) ends them at once without
    /// advancing any timer.
    /// </summary>
    internal void Remove(string name, bool now = true)
    {
        foreach (var fx in overlays.Union(new[] { mesh, permanent }).Where(fx => fx != null && fx.fx != null && fx.fx.name == name))
        {
            fx.terminated = true;
            if (now)
                Update(0);
        }
    }

    /// <summary>
    /// Returns true while the effect should keep playing. The colour phase is elapsed / fadeTime,
    /// wrapped for Loop and clamped otherwise. Example: fadeTime 2 and elapsed 3 give 0.5 for Loop
    /// and 1 for Clamp or Not. The shader curve uses elapsed / duration, which is not clamped.
    /// </summary>
    static bool UpdateMeshEffect( MeshEffect meshFx, float time )
    {
        // The duration test runs before time is added, so a non-looping effect still draws one
        // final frame past its duration before it ends.
        if ( !meshFx.terminated && ( meshFx.elapsed < meshFx.fx.duration || meshFx.fx.loop != EffectMaterial.Loop.Not ) )
        {
            meshFx.elapsed += time;

            var fxComplete = meshFx.elapsed / meshFx.fx.fadeTime;
            switch ( meshFx.fx.loop )
            {
                case EffectMaterial.Loop.Loop:
                    fxComplete = fxComplete % 1;
                    break;

                case EffectMaterial.Loop.Not:
                case EffectMaterial.Loop.Clamp:
                default:
                    fxComplete = Mathf.Clamp01(fxComplete);
                    break;
            }

            var color = meshFx.fx.fadeGradient.Evaluate( fxComplete );
            // A zero duration is written back onto the effect object itself as 1, so the division
            // below never divides by zero, and later uses of the same object see 1.
            if (meshFx.fx.duration == 0) meshFx.fx.duration = 1;	// HACK
            var shaderParam = meshFx.fx.shaderParameterCurve.Evaluate( meshFx.elapsed / meshFx.fx.duration );
            // Without an active shadow effect, shadows are driven to black.
            var shadowColor = !meshFx.fx.shadowFX.active ? Color.black : meshFx.fx.shadowFX.fadeGradient.Evaluate(fxComplete);

            meshFx.Update( color, shaderParam, shadowColor );
            // Rechecked after advancing time. Example: duration 1, elapsed 0.9 and time 0.2 give
            // 1.1, so this frame is applied and the effect is then deactivated.
            var result = meshFx.elapsed < meshFx.fx.duration || meshFx.fx.loop != EffectMaterial.Loop.Not;
            if ( !result )
            {
                meshFx.active = false;

            }
            return result;
        }

        meshFx.active = false;
        return false;
    }

    /// <summary>
    /// Applies the list of effects.
    /// </summary>
    public void ApplyEffects(string name, bool isPermanent = false)
    {
        // Without the effects registry, nothing is applied and nothing is logged.
        if (ViewEffectsData.Instance == null) 
            return;

        if (!string.IsNullOrEmpty(name))
        {
            // "a, b" yields "a" and "b", and each found effect is applied in list order.
            foreach (var fxname in name.Split(',').Select(s => s.Trim()))
            {
                // get effect
                var fx = ViewEffectsData.Instance.Find(fxname);
                if (fx != null)
                {
                    ApplyEffect(fx, isPermanent);
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Unknown view effect: " + fxname);
                }
            }
        }
    }

    /// <summary>
    /// The coroutine waits fx.delay seconds of scaled game time before it applies the effect.
    /// </summary>
    IEnumerator ApplyEffectDelay( EffectMaterial fx, bool isPermanent )
    {
        yield return new WaitForSeconds(fx.delay);
        ApplyEffectImpl(fx, isPermanent);
    }

    /// <summary>
    /// Applies the effect, after its delay if it has one.
    /// </summary>
    public void ApplyEffect(EffectMaterial fx, bool isPermanent = false)
    {
        if ( fx.delay > 0 )
        {
            // ViewEffect is not a MonoBehaviour, so the coroutine is hosted on the ViewEffectsData
            // instance.
            ViewEffectsData.Instance.StartCoroutine(ApplyEffectDelay(fx, isPermanent));
        }
        else
        {
            ApplyEffectImpl(fx, isPermanent);
        }
    }

    private void ApplyEffectImpl(EffectMaterial fx, bool isPermanent = false)
    {
        Common.GameObject model = null;

        // The team comes from a ModelConnection, otherwise from a FakeModel; with neither, model
        // stays null and the team filter is skipped.
        var modelConnection = user.GetComponent<ModelConnection>();
        if (modelConnection)
        {
            model = modelConnection.model;
        }
        else
        {
            var fakeModel = user.GetComponent<FakeModel>();
            if (fakeModel)
                model = fakeModel.model;
        }

        if (fx == null)
            return;

        // filter
        if (model != null)
        {
            var ok = true;
            // Team values other than Player and Enemy leave ok true, so the effect applies to
            // every team.
            switch (fx.filter.team)
            {
                case EffectMaterial.Filter.PlayerTeam.Player:
                    ok = model.team == GameManager.Instance.GetPlayerTeam();
                    break;
                case EffectMaterial.Filter.PlayerTeam.Enemy:
                    ok = model.team != GameManager.Instance.GetPlayerTeam();
                    break;
            }
            if (!ok) return;
        }

        // spawn hit effect
        SpawnHitEffect(fx);

        // instantiate permanent
        if (isPermanent)
        {
            // A permanent MeshEffect is kept between calls and only rebuilt when the overlay and
            // mesh kinds differ or it has no meshes, since overlays need their own duplicated renderers.
            if (permanent == null || permanent.isOverlay != fx.isOverlay || !permanent.HasMeshes)
            {
                if (permanent != null)
                    permanent.Dispose();
                permanent = new MeshEffect(fx.isOverlay);
                permanent.SetupMeshes(mesh, user);
            }
        }

        // pick overlay mesh fx
        if (fx.isOverlay)
        {
            // Pick order: the first inactive overlay, then an active one with strictly lower
            // priority, then one with equal priority ranked by timeLeft. Example: active
            // priorities 3, 1, 2 and a new priority 2 take the slot holding 1. When every slot is
            // higher, slot is null and the overlay is dropped.
            var slot = 
                isPermanent ? permanent : (
                    overlays.FirstOrDefault(o => !o.active)
                    ?? overlays.Where(o => o.fx.priority < fx.priority).FirstInOrder(o => o.fx.priority) //order, first is lowest,
                    ?? overlays.Where(o => o.fx.priority == fx.priority).FirstInOrder(o => o.timeLeft) // first is lowest.
                    );

            if (slot != null)
            {
                // Slots are reused, so a terminated flag left by KillFx or Remove must be cleared
                // or the new effect would end on the next Update.
                slot.terminated = false;
                slot.Setup(fx, 0, shadows);
            }

        }
        else
        {  // set this for the mesh.
            // For a permanent effect, permanent was already created in the block above.
            var meshFx = !isPermanent ? mesh : permanent;
            // An idle slot is always taken; an active one is replaced only by equal or higher
            // priority. Example: a running 5 is replaced by a new 5 and kept against a new 4.
            if (!meshFx.active || meshFx.fx.priority <= fx.priority)
            {
                meshFx.terminated = false;
                // The permanent effect writes material slot 1, beside the base material in slot 0;
                // the transient main effect writes slot 0.
                meshFx.Setup(fx, !isPermanent ? 0 : 1 , shadows);
            }
        }
    }

    /// <summary>
    /// Returns the spawned object only when it spawns at once; a queued effect returns null here
    /// and spawns later from Update.
    /// </summary>
    GameObject SpawnHitEffect( EffectMaterial fx  )
    {
        if (fx.hitEffect != null)
        {
            if (fx.hitDelay <= 0)
                return SpawnHitEffectImpl(fx);
            hitQueue.Add(new HitFxPending(fx));
        }
        return null;
    }

    /// <summary>
    /// One delayed hit prefab; timeLeft starts at hitDelay and Update lowers it by each deltaTime.
    /// </summary>
    class HitFxPending
    {
        internal EffectMaterial fx;
        internal float timeLeft;
        internal HitFxPending(EffectMaterial fx)
        {
            this.fx = fx;
            this.timeLeft = fx.hitDelay;
        }
    }

    GameObject SpawnHitEffectImpl( EffectMaterial fx )
    {
        if (fx.hitEffect != null && user != null)
        {
            // Without an anchor, the prefab is placed at the user's x and z with a fixed y of 4
            // and is parented to no transform.
            Transform anchor = user.GetAnchor(fx.hitAnchor);

            Vector3 fxPos = (anchor != null)
                ? anchor.position
                // HACK: If anchor DNE spawn at heightmap/ terrain Height of UnitController.
                : new Vector3(user.transform.position.x, 4.0f, user.transform.position.z);

            var effect = Object.Instantiate(fx.hitEffect, fxPos, Quaternion.identity) as GameObject;
            effect.transform.SetParent(anchor);
            // "Spark(Clone)" for an effect named Burn becomes "Spark-FX-Burn".
            effect.name = effect.name.Replace("(Clone)", "-FX-" + fx.name );

            effect.transform.localScale = !fx.hitUseScale ? Vector3.one : anchor.transform.localScale;

            // Instead of staying parented, the effect is detached and given a Follow component
            // that points at the anchor.
            if (fx.rotationIndependent)
            {
                effect.transform.SetParent(null);
                effect.AddMissingComponent<Follow>().follow = anchor;
            }

            return effect;
        }
        return null;
    }
    
	/// <summary>
	/// Only flags every slot as terminated; materials change when the next Update ends each effect.
	/// </summary>
	internal void KillFx( float time )
	{
		foreach ( var o in overlays )
		{
			if ( o != null ) o.terminated = true;
		}

        KillPermanent();
	    if (mesh != null)
	        mesh.terminated = true;
	}

    internal void KillPermanent()
    {
        if (permanent != null)
        {
            permanent.terminated = true;
        }
    }

    /// <summary>
    /// Releases all slots; only overlay and permanent overlay slots destroy renderer components,
    /// because those are duplicates.
    /// </summary>
    internal void Dispose()
    {
        if (permanent != null)
            permanent.Dispose();
        if (mesh != null)
            mesh.Dispose();
        foreach ( var o in overlays )
	    {	
            if (o != null)
		        o.Dispose();
	    }
    }

    /// <summary>
    /// Re-runs Setup on each slot with its stored effect and material slot, without shadows and
    /// with resetProperties false; elapsed restarts at 0.
    /// </summary>
    internal void ReApplyMaterials()
    {
        if (permanent != null)
            permanent.ReApplyMaterials();
        if (mesh != null)
            mesh.ReApplyMaterials();
        foreach (var o in overlays)
        {
            if (o != null)
                o.ReApplyMaterials();
        }
    }

    /// <summary>
    /// One effect slot: the renderers it writes to, their original materials, the material index it
    /// replaces, playback timing and the shadow materials it swapped.
    /// </summary>
    [DebuggerDisplay("{fx.name} ({active=_active})")]
	class MeshEffect
	{
        /// <summary>
        /// One shadow renderer and the material to restore on it; the two flags cache whether its
        /// current material has the time and tint properties.
        /// </summary>
        struct ShadowData
        {
            internal Renderer shadow;
            internal Material originalShadowMat;
            internal bool shadowNeedsColor, shadowNeedsTime ;
        }

		/// <summary>
		/// Material slot this effect writes: 0 for transient effects and overlays, 1 for a
		/// non-overlay permanent effect.
		/// </summary>
		int matIndex;
		/// <summary>
		/// The unit's own renderers for a non-overlay slot, or the duplicated child renderers for
		/// an overlay slot.
		/// </summary>
		Renderer[] renderers;
		
        public MeshEffect( bool overlay = false )
        {
            isOverlay = overlay;
        }

        internal bool isOverlay { get; private set; }

		bool _active;
		/// <summary>
		/// For overlays, toggling active also enables or disables their duplicated renderers; a
		/// non-overlay slot never hides the unit's renderers.
		/// </summary>
		internal bool active
		{
			get{ return _active; }
			set { 
				_active = value; 
				if ( isOverlay && renderers != null )
					Array.ForEach(renderers, o => o.enabled = value);
			}
		}

        /// <summary>
        /// Original material per renderer, kept in the same order as renderers.
        /// </summary>
        internal UnityEngine.Material[] materials;
        internal float timeLeft;
        internal EffectMaterial fx;
        internal float elapsed;
        internal bool isEmissive;
        internal bool needsTime;
        internal bool needsColor;
		/// <summary>
		/// Set to make UpdateMeshEffect end this effect on its next call.
		/// </summary>
		public bool terminated;

	    const string OVERLAY_SUFFIX = "-FXOverlay";
	    const string NOFX_TAG = "MeshEffect.NoFX";

        private const string EMISSIVE = "_EmissionColor";
        private const string TIME = "_ViewEffectsTime";
        private const string TINT = "_ViewEffectsTint";
        /// <summary>
        /// False after Dispose, which makes SetupMeshes build the renderer list again.
        /// </summary>
        internal bool HasMeshes
        {
            get { return renderers != null && renderers.Length > 0; }
        }

        /// <summary>
        /// Only the first call copies the reference's renderers and materials; later calls just
        /// zero the local transform of existing overlay duplicates. Each overlay duplicate is a
        /// child of its source renderer with identity local transform, so it draws over the same
        /// mesh.
        /// </summary>
        internal void SetupMeshes(MeshEffect reference, UseViewEffectsData user)
        {
            if (!HasMeshes)
            {
                renderers = reference.renderers != null ? (Renderer[])reference.renderers.Clone() : null;
                materials = reference.materials != null ? (Material[])reference.materials.Clone() : null;

                if (isOverlay && renderers != null)
                {
                    for (var i = 0; i < renderers.Length; ++i)
                    {
                        var origRenderer = renderers[i];

                        // prevent infinite loops if you do something weird.
                        if (user && origRenderer)
                        {
                            // When the renderer sits on the user or on a transform in its parent
                            // chain, duplicating it would copy the user's hierarchy, so that entry
                            // keeps the original renderer.
                            var isAnInfiniteLoop = user
                                .gameObject.transform.GetChain(t => t.parent)
                                .Contains(origRenderer.gameObject.transform);

                            if (isAnInfiniteLoop)
                            {
                                Debug.LogError(string.Format(
                                    "Infinite loop! Can't duplicate mesh {0} for viewEffect overlay.\nPut the mesh lower in the hiearchy.",
                                    origRenderer.name));
                                continue;
                            }
                        }

                        // set tagged components to be moved off the renderer.
                        var movedTagged = origRenderer.gameObject
                            .GetComponentsInChildren<Tags>(true)
                            .Where(o => o.tags.Any(t => t.ToLowerInvariant() == OVERLAY_TAG.ToLowerInvariant()));
                        foreach (var tag in movedTagged)
                            tag.transform.SetParent(null);
                        {
                            // duplicate renderer
                            var overlay = GameObject.Instantiate(origRenderer.gameObject);
                            overlay.name = overlay.name.Replace("(Clone)", OVERLAY_SUFFIX);
                            // Passing false keeps the local values; they are set explicitly below
                            // anyway.
                            overlay.transform.SetParent(origRenderer.transform, false);

                            // .. positioned at it's parent.
                            overlay.transform.localPosition = Vector3.zero;
                            overlay.transform.localRotation = Quaternion.identity; //Currently overlays don't rotate!?
                            overlay.transform.localScale = Vector3.one;

                            // tag it as overlay
                            overlay.AddMissingComponent<Tags>().tags.Add(OVERLAY_TAG);

                            // set renderer and material.
                            renderers[i] = overlay.GetComponent<Renderer>();
                            // Hidden until the slot becomes active.
                            renderers[i].enabled = false;
                            // The duplicate gets its own material array, so the effect can edit it
                            // without affecting the source renderer.
                            renderers[i].materials = (Material[])renderers[i].materials.Clone();

                            // move back the tagged components (copying that child object on the new overlay)
                            foreach (var tag in movedTagged)
                                tag.transform.SetParent(origRenderer.transform);
                        }
                    }
                }
            }
            else
            {
                // ensure lcoal scale/rotation based on parrent
                if (isOverlay && renderers != null)
                {
                    foreach (var o in renderers)
                    {
                        o.transform.localPosition = Vector3.zero;
                        o.transform.localRotation = Quaternion.identity;
                        o.transform.localScale = Vector3.one;
                    }
                }
            }
        }

        /// <summary>
        /// Skinned renderers come first and static meshes after, with materials kept parallel.
        /// Example: 2 skinned and 3 static renderers give skinned at 0–1 and static at 2–4. Only
        /// each renderer's first shared material is stored.
        /// </summary>
        internal void SetMeshes(GameObject gameObject)
        {
            var skins = gameObject
                .GetComponentsInChildren<SkinnedMeshRenderer>()
                .Where(o => AllowsFx(o))
                .ToArray();

            var fixedMeshes = gameObject
                .GetComponentsInChildren<MeshRenderer>()
                .Where(o => AllowsFx(o))
                .ToArray();

            // merge the arrays.
            renderers = new Renderer[skins.Length + fixedMeshes.Length];
            materials = new Material[skins.Length + fixedMeshes.Length];

            var c = 0;
            foreach (var r in skins)
            {
                renderers[c] = r;
                materials[c] = r.sharedMaterial;
                ++c;
            }
            foreach (var r in fixedMeshes)
            {
                renderers[c] = r;
                materials[c] = r.sharedMaterial;
                ++c;
            }
        }

		/// <summary>
		/// Equivalent to: no Tags, or none of the shadow, no-fx or overlay tags. Example: a
		/// renderer tagged "meshEffect.noFX" is rejected, and one tagged only with other tags is
		/// accepted.
		/// </summary>
		private static bool AllowsFx(Component o)
		{
			var tags = o.GetComponent<Tags>();
			return tags == null
				|| !(tags.tags.Any(t => t.ToLowerInvariant() == ViewEffect.SHADOW_TAG.ToLowerInvariant()) // dont let shadows do the fx also.
				|| tags.tags.Any(t => t.ToLowerInvariant() == NOFX_TAG.ToLowerInvariant()) //prevent conflics with existing NOFX effects.
                || tags.tags.Any(t => t.ToLowerInvariant() == OVERLAY_TAG.ToLowerInvariant()));
		}

        /// <summary>
        /// Puts the same effect material at matIndex on every renderer, growing the array when it
        /// is too short. Example: matIndex 1 on a renderer with one material gives [original,
        /// effect].
        /// </summary>
        internal void SetMaterial(Material material)
        {
            if (renderers != null)
            {
                for (var i = 0; i < renderers.Length; ++i)
                {
                    var r = renderers[i];
                    var rMats = r.materials;
                    if (r.materials.Length < matIndex + 1)
                    {
                        var expandedMats = new Material[matIndex + 1];
                        for (var j = 0; j < r.materials.Length; j++)
                            expandedMats[j] = rMats[j];
                        rMats = expandedMats;
                    }
                    rMats[matIndex] = material;
                    r.materials = rMats;
                }

                GetMaterialProps(material);
            }
        }

        /// <summary>
        /// A null material clears all three flags.
        /// </summary>
        void GetMaterialProps(Material material)
        {
            isEmissive = material != null && material.HasProperty(EMISSIVE);
            needsTime = material != null && material.HasProperty(TIME);
            needsColor = material != null && material.HasProperty(TINT);
        }

        /// <summary>
        /// Update the specified materialIndex, color and time.
        /// </summary>
        internal void Update(Color color, float time, Color shadowColor )
        {
            if (renderers != null)
            {
                foreach (var r in renderers.Where(o => o))
                {
                    var rMats = r.materials;
                    var c = rMats[matIndex];
                    if (c == null)
                    {
                        UnityEngine.Debug.LogWarningFormat("No material for renderer {0}", r);
                        continue;
                    }
                    if (isEmissive)
                    {
                        var emissive = c.GetColor(EMISSIVE);
                        emissive.a = color.a;
                        c.SetColor(EMISSIVE, emissive);
                    }

                    if (needsTime)
                        c.SetFloat(TIME, time);

                    if (needsColor)
                        c.SetColor(TINT, color);
                    else
                        c.color = color;

                    r.materials = rMats;
                }
            }

            if (shadows != null)
            {
                foreach (var shadow in shadows.Where(o => o.shadow))
                {
                    if (!shadow.shadow.material)
                    {
                        UnityEngine.Debug.LogWarningFormat("No material for shadow {0}", shadow.shadow);
                        continue;
                    }
                    if (shadow.shadowNeedsColor)
                        shadow.shadow.material.SetColor(TINT, shadowColor);
                    else
                        shadow.shadow.material.color = shadowColor;

                    if (shadow.shadowNeedsTime)
                        shadow.shadow.material.SetFloat(TIME, time);
                }
            }
        }

        /// <summary>
        /// Filled by SetupShadows and emptied by ResetShadow.
        /// </summary>
        List<ShadowData> shadows = new List<ShadowData>();

        /// <summary>
        /// Writes each renderer's stored original into slot matIndex, growing the array when
        /// needed; the property flags come from the first original only.
        /// </summary>
        internal void SetOriginalMaterials()
        {
            if (renderers != null && materials != null)
            {
                for (var i = 0; i < renderers.Length; ++i )
                {
                    var r = renderers[i];
                    var rMats = r.materials;
                    if (rMats.Length < matIndex + 1)
                    {
                        var expandedMats = new Material[matIndex + 1];
                        for (var j = 0; j < r.materials.Length; j++)
                            expandedMats[j] = r.materials[j];
                        rMats = expandedMats;
                    }
                    rMats[matIndex] = materials[i];
                    r.materials = rMats;
                }

                // just setting for one
                if (materials.Length > 0)
                    GetMaterialProps(materials[0]);
            }
        }

        /// <summary>
        /// Only a slot that has played an effect is rebuilt.
        /// </summary>
        internal void ReApplyMaterials()
        {
            if (fx != null)
            {
                Setup(fx, matIndex, null, false);
            }
        }

        /// <summary>
        /// Resets timing and chooses one of three modes: the original materials, a per-renderer
        /// copy merged with the listed properties, or the shared effect material. With no effect
        /// material and useOriginalMaterial off, the slot stays inactive. Shadows change only when
        /// they are passed in and the shadow effect is active.
        /// </summary>
        internal void Setup( EffectMaterial fx, int matIndex, MeshAndOriginalMaterial[] shadows, bool resetProperties = true )
		{
            this.fx = fx;
            timeLeft = fx.duration;
			elapsed = 0;
		    this.matIndex = matIndex;

            if (fx.useOriginalMaterial)
            {
                SetOriginalMaterials();
                active = true;
            }
            else
            {
                if (fx.material)
                {
                    if (fx.copyOriginalMaterial)
                    {
                        SetCopyMaterial(fx.material, fx.shaderProperties.floats, fx.shaderProperties.textures, fx.shaderProperties.colors, resetProperties);
                        active = true;
                    }
                    else
                    {
                        SetMaterial(fx.material);
                        active = true;
                    }
                }
                else
                {
                    active = false;
                }

            }

            // shadow?
            if (shadows != null && fx.shadowFX.active)
            {
                SetupShadows(fx, shadows, resetProperties);
            }
        }

        /// <summary>
        /// Each shadow renderer gets a fresh material, either a copy of its current one or a copy
        /// of the effect's shadow material, optionally merged with the original's properties and
        /// then overridden by the listed ones. Names become "Original (effect)". With
        /// resetProperties false, time and tint start at zero.
        /// </summary>
        private void SetupShadows(EffectMaterial fx, MeshAndOriginalMaterial[] shadows, bool resetProperties)
        {
            this.shadows.Clear();
            // instantiate materials for each shadow(to be safe)
            foreach (var ms in shadows)
            {
                var fxShadow = new ShadowData
                {
                    originalShadowMat = ms.originalMaterial,
                    shadow = ms.renderer
                };

                if ( fx.shadowFX.useOriginalMaterial )
                {
                    var originalNameS = fxShadow.shadow.material.name;
                    fxShadow.shadow.material = Object.Instantiate(fxShadow.shadow.material);
                    fxShadow.shadow.material.name = string.Format("{0} ({1})", originalNameS, fx.name);
                }
                else
                {
                    var originalName = fxShadow.shadow.material.name;
                    fxShadow.shadow.material = Object.Instantiate(fx.shadowFX.material);
                    fxShadow.shadow.material.name = string.Format("{0} ({1})", originalName, fx.name);

                    if (fx.shadowFX.copyOriginalMaterial)
                    {
                        fxShadow.shadow.material.CopyPropertiesFromMaterial(fxShadow.originalShadowMat);

                        foreach (var o in fx.shadowFX.shaderProperties.floats)
                            fxShadow.shadow.material.SetFloat(o, fx.shadowFX.material.GetFloat(o));
                        foreach (var o in fx.shadowFX.shaderProperties.textures)
                            fxShadow.shadow.material.SetTexture(o, fx.shadowFX.material.GetTexture(o));
                        foreach (var o in fx.shadowFX.shaderProperties.colors)
                            fxShadow.shadow.material.SetColor(o, fx.shadowFX.material.GetColor(o));
                    }

                }

                fxShadow.shadowNeedsTime = fxShadow.shadow.material != null && fxShadow.shadow.material.HasProperty(TIME);
                fxShadow.shadowNeedsColor = fxShadow.shadow.material != null && fxShadow.shadow.material.HasProperty(TINT);

                if (!resetProperties && fxShadow.shadowNeedsTime)
                    fxShadow.shadow.material.SetFloat(TIME, 0f);
                if (!resetProperties && fxShadow.shadowNeedsColor)
                    fxShadow.shadow.material.SetColor(TINT, Color.clear);

                this.shadows.Add(fxShadow);
            }
        }

        /// <summary>
        /// Makes one new instance per renderer: it takes the renderer's current slot properties,
        /// then the listed float, texture and colour properties from the effect material.
        /// </summary>
        private void SetCopyMaterial(Material material, string[] floatProperties, string[] textureProperties, string[] colorProperties, bool resetProperties)
        {
            GetMaterialProps(material);

            if (renderers != null)
            {
                for (var i = 0; i < renderers.Length; ++i)
                {
                    var r = renderers[i];
                    var rMats = r.materials;
                    if (rMats.Length < matIndex + 1)
                    {
                        var expandedMats = new Material[matIndex + 1];
                        for (var j = 0; j < r.materials.Length; j++)
                            expandedMats[j] = r.materials[j];
                        rMats = expandedMats;
                    }

                    var originalName = material.name;
                    var newMat = Object.Instantiate(material);
                    newMat.name = originalName;  // clean up name.

                    // The clone takes the renderer's current material properties, then the listed
                    // fields are overwritten from the effect material. An empty slot is not
                    // copied from.
                    if (rMats[matIndex] != null)
                        newMat.CopyPropertiesFromMaterial(rMats[matIndex]);

                    foreach (var o in floatProperties)
                        newMat.SetFloat(o, material.GetFloat(o));
                    foreach (var o in textureProperties)
                        newMat.SetTexture(o, material.GetTexture(o));
                    foreach (var o in colorProperties)
                        newMat.SetColor(o, material.GetColor(o));

                    if (!resetProperties && needsTime)
                        newMat.SetFloat(TIME, 0f);
                    if (!resetProperties && needsColor)
                        newMat.SetColor(TINT, Color.clear);

                    rMats[matIndex] = newMat;
                    r.materials = rMats;
                }
            }
        }

        /// <summary>
        /// Renderers are nulled before active is cleared, so the setter no longer touches destroyed
        /// components; Object.Destroy on a Renderer removes that component only, not its
        /// GameObject.
        /// </summary>
        internal void Dispose()
		{
            if (isOverlay && renderers != null)
            {
                foreach (var o in renderers)
                {
                    if (o != null)
                        Object.Destroy(o);
                }
            }
            renderers = null;
            materials = null;
            active = false;

            ResetShadow();
        }

	    /// <summary>
	    /// Puts back the material captured when ViewEffect was built on every shadow this slot
	    /// changed, then forgets them.
	    /// </summary>
	    public void ResetShadow()
	    {
	        if (@shadows != null)
	        {
                for (var i = 0; i < this.shadows.Count; i++)
                {
                    var data = this.shadows[i];
                    data.shadow.material = data.originalShadowMat;  // give back to the original shadow.
                }
                this.shadows.Clear();
	        }
        }

        /// <summary>
        /// Captures each renderer's current first material as its new original, and reapplies it
        /// when the running effect uses original materials.
        /// </summary>
        internal void ResetOriginalMaterials()
        {
            if (renderers != null)
            {
                for (int i = 0; i < renderers.Length; ++i)
                    materials[i] = renderers[i].materials[0];
                if (active && fx.useOriginalMaterial)
                    SetOriginalMaterials();
            }
        }

        /// <summary>
        /// Returns null when the renderer is not listed or has no matching material entry.
        /// </summary>
        internal Material GetOriginalMaterial(Renderer r)
        {
            int i = renderers.IndexOf(r);
            return i >= 0 && i < materials.Length ? materials[i] : null;
        }

        /// <summary>
        /// Copies the array, so later changes to one slot's array do not alter the other's.
        /// </summary>
        internal void SetOriginalMaterials(MeshEffect copy)
        {
            materials = (Material[])copy.materials.Clone();
        }
    }
    /// <summary>
    /// A shadow renderer paired with the material it had when ViewEffect was built, which
    /// ResetShadow restores.
    /// </summary>
    struct MeshAndOriginalMaterial
    {
        internal Renderer renderer;
        internal Material originalMaterial;
        public MeshAndOriginalMaterial(Renderer renderer, Material material)
        {
            this.renderer = renderer;
            this.originalMaterial = material;
        }
    }
}
