using UnityEngine;
using System.Collections;
using System.Linq;
using InGame.Utils;
using Lanes;

/// <summary>
/// Controls the camera when browsing the map. It allows the camera position to be anchored to waypoints (specially useful in macro-movements, whereas the UIScrollView is more useful in micro-movements).
/// It allows using mouse scroll, dragging for browsing, and includes momentum and spring effects
/// </summary>
public class MapCameraController : MonoBehaviour {

	public static MapCameraController Instance {get; private set;}


	#region public properties
	/// <summary>
	/// Name of the objects containing the waypoint path
	/// </summary>
	[Comment("Name of the objects containing the waypoint path")]
	public string positionsWP = "camera_map";
	public string lookAtsWP = "camera_map_lookat";

	/// <summary> Percentage of the current scroll (value between 0 and 1).
	/// If 0.0, the camera is at the start of the scroll, if 1.0, on the end, if 0.5, on the middle, etc.
	/// When using speeds and momentum and spring effects, this is almost exclusively controlled internally,
	/// but you could treat this as a value to give it some impulse sometimes (for example, as a reaction to a key pressed)
	/// </summary>
	[Range(0f,1f)]
	public float currentScroll;
	
	/// <summary>
	/// UIScrollView-like interface
	/// </summary>
	[Comment("UIScrollView-like interface")]
	public UIScrollView.DragEffect dragEffect = UIScrollView.DragEffect.MomentumAndSpring;
	public float scrollWheelFactor = 0.25f;
	public float momentumAmount = 35f;
	public float dampenStrength = 9f;

	[Range(0f,1f)]
	[Comment("Percentage of scroll per second")]
	public float scrollSpeed = 0.01f;
	/// <summary>
	/// Turns scrollSpeed into a fraction of the path per unit of drag. For example, 0.01 over a
	/// path of length 50 moves 0.0002 of the scroll for each pixel.
	/// </summary>
	public float finalScrollSpeed {
		get {
			return pathLength == 0 ? scrollSpeed : scrollSpeed/pathLength;
		}
	}
	/// <summary>
	/// Initial scroll start. Normally this should be set to 0f, but if you need the camera to start in another position do it here
	/// </summary>
	[Range(0f, 1f)]
	public float initialScroll;

	private float pathLength = 1f;

	[Range(0f, 0.1f)]
	public float springLimitDown = 0.005f;
	[Range(0f, 0.1f)]
	public float springLimitUp = 0.005f;
	
	
	public MapCameraController() {
	}
	#endregion
	
	#region private properties
	private float momentum = 0f;
	private float scroll = 0f;
	
	private bool shouldMove = false;
	private bool pressed = false;

	private Vector3[] points;
	private Vector3[] pointLookAt;

	private MapCameraSpring springer;
	#endregion	


	#region Gizmo
	private static Color gizmoColorCamPos = Color.yellow;
	private static Color gizmoColorLimits = new Color(1,1,0,0.5f);
	
	/// <summary>
	/// DrawManyGizmos restores points afterwards, so drawing gizmos leaves the runtime path
	/// unchanged.
	/// </summary>
	public void OnDrawGizmos() {
		DrawManyGizmos(currentScroll.AsSingleElement(), gizmoColorCamPos);
		DrawManyGizmos(springLimitDown.AsSingleElement().Concat((1f-springLimitUp).AsSingleElement()), gizmoColorLimits, 0.2f);
	}
	
	public void DrawManyGizmos(System.Collections.Generic.IEnumerable<float> scrolls, Color color, float sphereSize = 0.4f) {
		var oldPoints = points;
		var oldLookAts = pointLookAt;
		GetPoints ();
		if (points != null && points.Length > 0) {
			foreach (var unitScroll in scrolls) {
				var camPos = GetPoint (unitScroll);
				Gizmos.color = color;
				Gizmos.DrawWireSphere(camPos, sphereSize);
				if (pointLookAt != null && pointLookAt.Length > 0) {
					var camLookAtPos = GetLookAt (unitScroll);
					Gizmos.DrawLine (camPos, camLookAtPos);
					Gizmos.DrawWireSphere (camLookAtPos, sphereSize);
				}
			}
		}
		points = oldPoints;
		pointLookAt = oldLookAts;
	}
	#endregion
	
	/// <summary>
	/// OnValidate is called when the script is loaded or a value is changed in the inspector (Called in the editor only).
	/// </summary>
	public void OnValidate() {
		// Previews the camera position in the editor without replacing the cached path. pathLength
		// does stay recalculated, though.
		if (isActiveAndEnabled) {
			var oldPoints = points;
			var oldLookAts = pointLookAt;
			
			GetPoints (); // recalculate path length
			ApplyScroll (); // set waypoint-controlled camera position
			
			points = oldPoints;
			pointLookAt = oldLookAts;
		}
	}
	
	/// <summary>
	/// Gets the points of the current path right now. It is useful for external scripts who may need to use the data right this moment
	/// </summary>
	/// <param name="outPositions">Output positions.</param>
	/// <param name="outLookAts">Output look ats (might be null).</param>
	public void GetPointsRightNow(out Vector3[] outPositions, out Vector3[] outLookAts) {
		var oldPoints = points;
		var oldLookAts = pointLookAt;
		
		GetPoints (); // recalculate path length
		outPositions = points;
		outLookAts = pointLookAt;	
		
		points = oldPoints;
		pointLookAt = oldLookAts;	
	}

	/// <summary>
	/// Awake is called when the script instance is being loaded.
	/// </summary>
	void Awake() {
		Instance = this;
		GetPoints ();

		currentScroll = initialScroll;
		transform.position = GetPoint (initialScroll);
		springer = NGUITools.AddMissingComponent<MapCameraSpring> (gameObject);
	}
	
	private void GetPoints() {
		GameObject gmObject = GameObject.FindGameObjectWithTag ("WaypointManager");
		// If the path is not found, points and pathLength keep their earlier values, or null and 1
		// before any path has loaded.
		if (!gmObject) { // map not ready yet
			return;
		}
		
		var wpScript = gmObject.GetComponent<SWS.WaypointManager> ();
		var positionT = wpScript.transform.Find (positionsWP);
		if (positionT) {
			var spathPoints = positionT.GetComponent<SWS.PathManager> ().GetPathPoints (false);
			// The first and last points are repeated. This seems to give the spline its end
			// tangents, so that 0 and 1 land exactly on the end waypoints.
			points = spathPoints[0].AsSingleElement()
				.Concat (spathPoints)
				.Concat (spathPoints[spathPoints.Length-1].AsSingleElement()).ToArray();
			pathLength = SWS.WaypointManager.GetPathLength(points);
		}
		var lookAtT = wpScript.transform.Find (lookAtsWP);
		if (lookAtT) {
			var lookAtPoints = lookAtT.GetComponent<SWS.PathManager> ().GetPathPoints (false);
			pointLookAt = lookAtPoints[0].AsSingleElement()
				.Concat (lookAtPoints)
				.Concat (lookAtPoints[lookAtPoints.Length-1].AsSingleElement()).ToArray();
		}
	}
	
	public Vector3 GetPoint(float p) {
		return SWS.WaypointManager.GetPoint (points, Mathf.Clamp01(p));
	}
	
	public Vector3 GetLookAt(float p) {
		return SWS.WaypointManager.GetPoint (pointLookAt, Mathf.Clamp01(p));
	}

	#region UIScrollView-like interface
	/// <summary>
	/// Scrolls the specified delta.
	/// </summary>
	/// <param name="delta">Delta.</param>
	public void OnScroll(float delta) {
		if (isActiveAndEnabled && scrollWheelFactor != 0f) {
			shouldMove = true;
			
			// Only apply force if the scroll happened in the same direction as before.
			if (Mathf.Sign(scroll) != Mathf.Sign(delta))
				scroll = 0f;
			scroll += delta * scrollWheelFactor;
			
			if (springer) springer.StopSpringing ();
		}
	}
		
	public void OnClick() {
	}

	public void OnDrag(Vector2 delta) {
		if (isActiveAndEnabled) {
			float deltaDistance = delta.x;
			
			// Calculate the momentum
			if (dragEffect == UIScrollView.DragEffect.None) momentum = 0f;
			else momentum = Mathf.Lerp(momentum, momentum + deltaDistance*(0.01f*momentumAmount), 0.67f);
			
			Scroll(deltaDistance);
		}
	}

	public bool notPressed {get;set;}
	internal void OnPress(bool isDown, int clickedButton = -1) {
		if (isActiveAndEnabled) {
			shouldMove = true;
			pressed = isDown;
			if (isDown) {
				notPressed = false;
				momentum = 0f;
				if (springer) springer.StopSpringing ();
				
				// Every slot receives this broadcast and closes its pop-up, except the Fight slot
				// whose num equals clickedButton.
				Messenger<int>.Broadcast(MessengerEventsEnum.CAMPAIGN_MAP_PRESSED, clickedButton);
			}
		}
	}
	#endregion
	/// <summary>
	/// Calculates fixed and smooth update.
	/// </summary>
	private void ApplyScroll() {
		// Clamp the scroll
		currentScroll = Mathf.Clamp01(currentScroll);
		// Camera position.
		transform.position = GetPoint (currentScroll);
		// Camera angle.
		if (pointLookAt != null && pointLookAt.Length > 0)
			transform.LookAt(GetLookAt(currentScroll), Vector3.up);
	}
	
	/// <summary>
	/// LateUpdate is called every frame, if the MonoBehaviour is enabled.
	/// </summary>
	void LateUpdate () {
		if (!shouldMove) return;
		float deltaTime = Time.deltaTime;
		
		// Dampen the momentum
		if (!pressed) {

			// Apply the scroll limits.
			if (currentScroll < springLimitDown || currentScroll > 1f-springLimitUp) {
				var tScroll = currentScroll < springLimitDown ? springLimitDown : 1f-springLimitUp;
				// Spring back into place
				if (dragEffect == UIScrollView.DragEffect.MomentumAndSpring && springer) {
					springer.SpringToTarget (tScroll);
				} else {
				    SetScrollAmount (tScroll);
				}
			} 
			// Apply momentum
			else if (Mathf.Abs(momentum) > 0.0001f || Mathf.Abs(scroll) > 0.0001f) {
				// Leftover wheel scroll feeds into the momentum.
				momentum -= scroll * 0.05f;
				scroll = NGUIMath.SpringLerp(scroll, 0f, 20f, deltaTime);
				
				var f = MathUtils.SpringDampen(ref momentum, dampenStrength, deltaTime);
				Scroll(f);
			} else {
				scroll = 0f;
				momentum = 0f;
				
				// Don't disable this component if it's being dragged or if it has a spring on it
				SpringPanel sp = GetComponent<SpringPanel>();
				// Keeps LateUpdate running while a SpringPanel is still moving the view.
				if (sp != null && sp.enabled) return;
				shouldMove = false;
			}
		} else {
			// While the map is held, the wheel scroll is dropped and momentum only decays.
			// Dragging moves the camera directly.
			scroll = 0f;
			MathUtils.SpringDampen(ref momentum, dampenStrength, deltaTime);
		}
	}

	private void Scroll (float delta) {
		// The sign is inverted, so dragging right moves the camera back along the path.
		currentScroll -= delta * finalScrollSpeed;
		ApplyScroll ();
	}
	
	/// <summary>
	/// Centers the map on the mission given
	/// </summary>
	/// <param name="mission">Mission to center the map on.</param>
	public void CenterOnMission(int mission) {
		CenterOnMission (mission, false);
	}

	public void CenterOnMission(int mission, bool immediate) {
		if (springer) springer.CenterOnMission (mission, immediate);
	}

	public void CenterOnMission(int mission, float strength) {
		if (springer) {
			// Sets a custom strength for this one call only, then restores the old value.
			var oldStrength = springer.strength;
			springer.strength = strength;
			springer.CenterOnMission (mission);
			springer.strength = oldStrength;
		}
	}

	/// <summary>
	/// Sets the scroll amount immediately.
	/// </summary>
	/// <param name="scroll">Scroll.</param>
	public void SetScrollAmount(float scroll) {
		momentum = 0f;
		this.scroll = 0f;
		currentScroll = scroll;
		ApplyScroll ();
	}
}
