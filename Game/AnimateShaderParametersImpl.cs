/*
 * Drives material color, float, texture offset and texture scale properties over time from curves.
 * Subclasses set _material before Init, which records each property's original value. Update then
 * evaluates every enabled entry against a shared elapsed clock. TriggerShaderParameters starts
 * entries whose trigger string matches by stamping t0 and enabling them, and OneShot entries put
 * their original back and switch off when they finish. OnDestroy writes all captured originals
 * back.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using InGame.Utils;

public class AnimateShaderParametersImpl : MonoBehaviour
{
    /// <summary>
    /// The material being animated; subclasses fill it in, and every read and write here is skipped
    /// while it is null.
    /// </summary>
    [SerializeField]
    [Lanes.ReadOnly]
    protected Material _material;

    public Material Material
    {
        get
        {
            return _material;
        }
    }
    
    /// <summary>
    /// How the phase (time since trigger divided by cycleDuration) is mapped before the curve
    /// lookup; see LoopValue.
    /// </summary>
    public enum Loop
    {
        Not,
        Loop,
        Clamp,
        PingPong,
        OneShot,
    }
    [System.Serializable]
    public class Property
    {
        public string property;
        public string trigger;

        /// <summary>
        /// Value of elapsed when this entry was last triggered; evaluation measures time from it.
        /// </summary>
        internal float t0;
        internal bool enabled;

        internal virtual void Enable()
        {
            enabled = true;
        }
    }
    [System.Serializable]
    public class Color : Property
    {
        public Loop loop = Loop.Loop;
        public Gradient colorCurve;
        public float cycleDuration;
        
        /// <summary>
        /// Captured by Init only if the material has the property; it stays null otherwise, and
        /// then nothing is restored for this entry.
        /// </summary>
        internal UnityEngine.Color? original;
    }

    [System.Serializable]
    public class Number : Property
    {
        public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
        public Loop loop = Loop.Loop;
        public float cycleDuration;
        
        internal float? original;
    }

    [System.Serializable]
    public class Vector2 : Property
    {
        [System.Serializable]
        public class Component{
            public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
            public Loop loop = Loop.Loop;
            /// <summary>
            /// Multiplies time before dividing by cycleDuration: elapsed 2, speed 0.5 and
            /// cycleDuration 1 give phase 1, which Loop maps to 0.
            /// </summary>
            public float speed = 1;
            public float cycleDuration = 1;
            
            /// <summary>
            /// Cleared when this axis finishes a OneShot; Eval2D then holds the original value for
            /// this axis.
            /// </summary>
            internal bool enabled;
        }

        public Component x;
        public Component y;

        public UnityEngine.Vector2? original;

        /// <summary>
        /// Re-arms both axes as well, since a finished OneShot axis would otherwise stay disabled.
        /// </summary>
        internal override void Enable()
        {
            base.Enable();
            x.enabled = true;
            y.enabled = true;
        }
    }

    public List<Color> colors = new List<Color>();
    public List<Number> numbers = new List<Number>();
    public List<Vector2> texOffset = new List<Vector2>();
    public List<Vector2> texScale = new List<Vector2>();

    /// <summary>
    /// Seconds accumulated by Update since creation or ResetTime; t0 values are stamped from it.
    /// </summary>
    float elapsed = 0;

    protected void Awake()
    {
        Init();
    }

    public void Init()
    {
        // Only properties the material actually has get an original; calling Init again records
        // whatever values the material holds at that moment.
        if (_material != null) {
            foreach (var itr in colors.Where(p=>_material.HasProperty(p.property))) {
                itr.original = _material.GetColor(itr.property);
            }
            foreach (var itr in numbers.Where(p=>_material.HasProperty(p.property))) {
                itr.original = _material.GetFloat(itr.property);
            }
            foreach (var itr in texOffset.Where(p=>_material.HasProperty(p.property))) {
                itr.original = _material.GetTextureOffset(itr.property);
            }
            foreach (var itr in texScale.Where(p=>_material.HasProperty(p.property))) {
                itr.original = _material.GetTextureScale(itr.property);
            }
        }
    }

	/// <summary>
	/// Maps a phase to curve time. Examples: Loop turns 2.3 into 0.3; PingPong turns 1.5 into 0.5
	/// and 0.25 into 0.25; Clamp turns 1.4 into 1; OneShot turns 1.2 into 1 and sets end; Not and
	/// any other type pass the phase through unchanged.
	/// </summary>
	float LoopValue(float value, Loop type, out bool end)
	{
        end = false;

		switch(type) {
			default:
				return value;
            case Loop.OneShot:
                end = (value > 1) || (value < 0);
                return Mathf.Clamp(value, 0, 1);
            case Loop.Clamp:
                return Mathf.Clamp(value, 0, 1);
			case Loop.Loop:
				// The C# remainder keeps the sign, so a negative phase such as -0.3 stays -0.3.
				return value % 1;
			case Loop.PingPong:
				// Triangle wave with period 2: phase 0 gives 0, 1 gives 1, 2 gives 0 again.
				return 1-Mathf.Abs((value % 2)-1);
		}
	}

    /// <summary>
    /// Writes back only the originals Init captured, and skips properties the material lacks.
    /// </summary>
    protected void Restore()
    {
        if (_material != null)
        {
            foreach (var itr in colors.Where(p=>p.original.HasValue && _material.HasProperty(p.property))){
                _material.SetColor(itr.property, itr.original.Value);
            }
            foreach (var itr in numbers.Where(p=>p.original.HasValue && _material.HasProperty(p.property))){
                _material.SetFloat(itr.property, itr.original.Value);
            }
            foreach (var itr in texOffset.Where(p=>p.original.HasValue && _material.HasProperty(p.property))){
                _material.SetTextureOffset(itr.property, itr.original.Value);
            }
            foreach (var itr in texScale.Where(p=>p.original.HasValue && _material.HasProperty(p.property))){
                _material.SetTextureScale(itr.property, itr.original.Value);
            }
        }
    }

	public void OnDestroy()
	{
        // Evaluating at time 0 gives a negative phase to any entry triggered after time 0, so
        // OneShot entries end and reset before Restore writes every captured original back.
        Evaluate(0);
		Restore();
	}

	public void Update()
	{
        // Evaluating before advancing the clock makes the first frame, and any entry triggered
        // earlier in the same frame, start at phase 0.
        Evaluate(elapsed);
        elapsed += Time.deltaTime;
	}

    protected void Start()
    {
        // Entries whose trigger equals the empty string start automatically here.
        TriggerShaderParameters(string.Empty);
    }

    [ContextMenu("Restart")]
	public void ResetTime()
	{
        // Clears the clock and every entry's state, then restarts the empty-trigger entries;
        // Vector2 axis flags are re-armed only through Enable.
        elapsed = 0;
        foreach (var itr in All) {
            itr.enabled = false;
            itr.t0 = 0;
        }
        TriggerShaderParameters(string.Empty);
	}

    void Evaluate(float t)
    {
        if (_material != null)
        {
            foreach (var itr in colors.Where(p=>p.enabled && _material.HasProperty(p.property))){
                bool end;
                // The phase is the time since this entry's trigger divided by cycleDuration; it is
                // passed through LoopValue and then looked up in the gradient.
                var value = itr.colorCurve.Evaluate(LoopValue((t-itr.t0)/itr.cycleDuration, itr.loop, out end));
                _material.SetColor(itr.property, value);
                // A finished OneShot puts the original back over the last curve value and stops
                // updating this entry.
                if (end) {
                    if (itr.original.HasValue) {
                        _material.SetColor(itr.property, itr.original.Value);
                    }
                    itr.enabled = false;
                }
            }
            foreach (var itr in numbers.Where(p=>p.enabled && _material.HasProperty(p.property))){
                bool end;
                var value = itr.curve.Evaluate(LoopValue((t-itr.t0)/itr.cycleDuration, itr.loop, out end));
                _material.SetFloat(itr.property, value);
                if (end) {
                    if (itr.original.HasValue) {
                        _material.SetFloat(itr.property, itr.original.Value);
                    }
                    itr.enabled = false;
                }
            }
            // Texture vectors get their end handling inside Eval2D, which may disable the entry.
            foreach (var itr in texOffset.Where(p=>p.enabled && _material.HasProperty(p.property))){
                _material.SetTextureOffset(itr.property, Eval2D(t, itr));
            }
            foreach (var itr in texScale.Where(p=>p.enabled && _material.HasProperty(p.property))){
                _material.SetTextureScale(itr.property, Eval2D(t, itr));
            }
        }
    }

    UnityEngine.Vector2 Eval2D(float t, Vector2 prop)
    {
        UnityEngine.Vector2 value2;
        bool end = false;
        bool end2 = false;
        var elapsed = t-prop.t0;
        // A disabled axis holds its original value; an axis with no original keeps following its
        // curve.
        value2.x = prop.x.enabled || !prop.original.HasValue?
            prop.x.curve.Evaluate(LoopValue(elapsed*prop.x.speed/prop.x.cycleDuration, prop.x.loop, out end))
            :
            prop.original.Value.x;
        value2.y = prop.y.enabled || !prop.original.HasValue?
            prop.y.curve.Evaluate(LoopValue(elapsed*prop.y.speed/prop.y.cycleDuration, prop.y.loop, out end2))
            :
            prop.original.Value.y;
        if (end) {
            prop.x.enabled = false;
        }
        if (end2) {
            prop.y.enabled = false;
        }
        // Once both axes have finished, the whole entry stops and snaps back to its original if
        // one was captured.
        if (!prop.x.enabled && !prop.y.enabled) {
            prop.enabled = false;
            if (prop.original.HasValue) {
                value2 = prop.original.Value;
            }
        }
        return value2;
    }

    /// <summary>
    /// Uses exact, case-sensitive matching; every matching entry restarts from the current clock,
    /// even if it is already running.
    /// </summary>
    public void TriggerShaderParameters(string trigger)
    {
        foreach (var itr in All) {
            if (itr.trigger == trigger) {
                itr.t0 = elapsed;
                itr.Enable();
            }
        }
    }

    /// <summary>
    /// All four lists as one sequence, in the order colors, numbers, texOffset, texScale, used for
    /// triggering and resetting.
    /// </summary>
    IEnumerable<Property> All
    {
        get
        {
            return (new IEnumerable<Property>[]{
                colors.Cast<Property>(),
                numbers.Cast<Property>(),
                texOffset.Cast<Property>(),
                texScale.Cast<Property>()
            }).SelectMany(s => s);
        }
    }
}
