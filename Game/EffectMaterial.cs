/*
 * Serializable description of one visual effect, looked up by name through ViewEffectsData.Find.
 * It holds a team filter, an optional hit effect object with delay and anchor, and a material with
 * shader property names to animate. It also holds timing, looping and a fade gradient, plus nested
 * settings for a shadow effect.
 */
using System;
using System.Diagnostics;
using UnityEngine;

[Serializable]
public class EffectMaterial
{
	public enum Loop
	{
		Not,
		Loop,
		Clamp
	}

	// Standard
	public string name;
	public Filter filter;
	public GameObject hitEffect;
	public float hitDelay;
	public bool hitUseScale;
	public Material material;
	public bool useOriginalMaterial;
	[Tooltip("Duplicate the fx material, then copy parameters from original material")]
	public bool copyOriginalMaterial;
	public ShaderProperties shaderProperties;
    public bool isOverlay;
	public float delay;
	/// <summary>
	/// Not, Loop or Clamp select how the effect behaves once duration has elapsed.
	/// </summary>
	public Loop loop;
	public Gradient fadeGradient;
	public int priority;

	public AttackData.HitAnchor hitAnchor = AttackData.HitAnchor.AnchorFX;
	public bool rotationIndependent;

	[Tooltip ("Only affects the shader parameter, not the color gradient")]
	public AnimationCurve shaderParameterCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public float duration = 1f;
	public float fadeTime = 1f;

	// ShadowFX
	public ShadowFX shadowFX;

	[Serializable]
	[DebuggerDisplay("{team}")]
	public class Filter
	{
		/// <summary>
		/// Explicit values keep serialized data stable if members are reordered.
		/// </summary>
		public enum PlayerTeam { None = 0, Player = 1, Enemy = 2 };
		public PlayerTeam team;
	}

	[Serializable]
	public class ShaderProperties
	{
		/// <summary>
		/// Property names only, grouped by shader type.
		/// </summary>
		public string[] floats;
		public string[] textures;
		public string[] colors;
	}

	[Serializable]
	[DebuggerDisplay("ShadowFX active={active}")]
	public class ShadowFX
	{
		public bool active;
		public Material material;
		/// <summary>
		/// Defaults to true, unlike the outer useOriginalMaterial, which defaults to false.
		/// </summary>
		public bool useOriginalMaterial = true;
		public bool copyOriginalMaterial;
        public EffectMaterial.ShaderProperties shaderProperties;
		public Gradient fadeGradient;
		public AnimationCurve shaderParameterCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	}
}
