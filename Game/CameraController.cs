/*
 * Drives one scene camera that sits as a child of a parent transform created at runtime. Drag,
 * pinch and scroll input from the NGUI fall-through move and zoom that parent, and LateUpdate then
 * applies free movement with momentum and minimap pull, following a game object, or a scripted
 * move toward an anchor, depending on CamState. UpdateZoom places the camera on a tilted arc
 * around the parent: the arc's radius scales with currentZoom and its angle follows a curve.
 * CheckLimits springs zoom and parent position back toward designer limits that tighten as zoom
 * grows. Messenger events unlock the camera, toggle input, set follow targets and forward lane
 * locks. Update and LateUpdate do nothing while locked, which stays true until the game-start
 * event.
 */
using UnityEngine;
using System.Collections;
using Common;
using GameObject = UnityEngine.GameObject;
using Lanes;
using InGame.Utils;
using CoreGame;

/// <summary>
/// Awake reads the Camera with GetComponent, so that component has to be on the same object.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour {
    /// <summary>
    /// Awake assigns this, so if several controllers exist, the last one to wake is the one
    /// exposed.
    /// </summary>
    public static CameraController Instance { get; private set; }

    /// <summary>
    /// Normal is free movement, Follow tracks objToFollow, and ScriptFollowCam blends toward a
    /// scripted anchor and ignores press, drag and zoom input.
    /// </summary>
    public enum State
    {
        Normal,
        Follow,
        ScriptFollowCam
    }
    
    [SerializeField][ReadOnly]
    private State camState = State.Normal;

    public State CamState
    {
        get { return camState; }
        // Leaving Follow for any state, even Follow again, clears the start-follow flag. Leaving
        // ScriptFollowCam for another state starts a smooth recovery in UpdateZoom instead of a
        // snap.
        private set
        {
            if (camState == State.Follow)
            {   // Any leaving of the follow state cancels the start follow
                followingInvokerOnStart = false;
            }
            // Any other assignment clears the flag, so setting a state mid-recovery (for example
            // Normal again from a lock event) ends the eased return.
            recoverFromScriptCam = (value != State.ScriptFollowCam && camState == State.ScriptFollowCam);
            camState = value;
        }
    }

    /// <summary>
    /// While true, UpdateZoom springs the camera toward its computed pose, and UpdateCamPos keeps
    /// calling UpdateZoom until the pose is reached.
    /// </summary>
    private bool recoverFromScriptCam = false;

    /// <summary>
    /// Applied in Awake. UpdateZoom later overwrites the rotation with LookAt each time it runs.
    /// </summary>
    public Quaternion startingRotation = Quaternion.Euler(50.0f, 0.0f, 0.0f);
    public float startingFov = 20;

    /// <summary>
    /// Once GameOver, ClickLanes no longer raycasts and always reports -1.
    /// </summary>
    private GameState gameState = GameState.GameStart;
    public Plane groundPlane;
    
    /// <summary>
    /// Start takes this transform's position as the map center and parent origin, and its up vector
    /// as the normal of the drag plane.
    /// </summary>
    public Transform camTarget;
    
    //Limit the camera to an area
    [Header("Limits")]
    [Tooltip("A corner of the soft limit")] public Transform leftLimit;
    /// <summary>
    /// CheckPositionLimits uses only the x and z of both corners and sorts them with Min and Max,
    /// so either corner may be the lower one.
    /// </summary>
    [Tooltip("The opposite corner of the soft limit")] public Transform rightLimit;
    //the limit of the area gets smaller as we zoom out
    [Tooltip("Shrink the limit by this amount on zoomOut")] 
    public Vector2 zoomOutLimitShrink = new Vector2(0,0);
    //the bad limit can only be overcome for a short delta
    [Tooltip("Guaranteed to never get further away than this from the soft limit in zoom in")]
    public float hardLimitMin = 10;
    /// <summary>
    /// Used with hardLimitMin as hardLimitMin + (hardLimitMax - hardLimitMin) * currentZoom. This
    /// is not clamped, so zoom values above 1 extend past this value.
    /// </summary>
    [Tooltip("Guaranteed to never get further away than this from the soft limit in zoom out")] 
    public float hardLimitMax = 12.5f;
    //the soft limit can be overcome, but is always pushing back
    [Tooltip("Minimum strength in the soft limit area")]
    public float softLimitStrengthMin = 2;
    /// <summary>
    /// The spring strength rises linearly from the minimum to this value as the squared overshoot
    /// ratio goes from 0 to 1, and stays here beyond the hard limit.
    /// </summary>
    [Tooltip("Maximum strength in the soft limit area")]
    public float softLimitStrengthMax = 10;

    //follow
    [Header("Follow")]
    [Tooltip("Strength of unit following.")]
    public float followStrength = 5.0f;
    /// <summary>
    /// All follow shifts are viewport units subtracted from the followed object's viewport position
    /// before it is turned back into a world point.
    /// </summary>
    [Tooltip("Shift the camera vertically when following an unit that came from the left"), Range(-1f, 1f)]
    public float followLeftVerticalShift = 0;
    [Tooltip("Shift the camera horizontally when following an unit that came from the left"), Range(-1f, 1f)]
    public float followLeftHorizontalShift = -0.25f;
    [Tooltip("Shift the camera vertically when following an unit that came from the right"), Range(-1f, 1f)]
    public float followRightVerticalShift = 0;
    [Tooltip("Shift the camera horizontally when following an unit that came from the right"), Range(-1f, 1f)]
    public float followRightHorizontalShift = 0.125f;
    /// <summary>
    /// Multiplies the vertical viewport distance between the object and the projected central axis,
    /// so 0 ignores the axis and 1 applies the full correction.
    /// </summary>
    [Tooltip("1 => Center on central axis (old camera behavior). 0 => ignore the central axis"), Range(0f, 1f)]
    public float followCenterWeight = 0.45f;
    /// <summary>
    /// Scaled by the model's posx divided by (laneLength - invokerOffset), then added to the
    /// horizontal shift for either team.
    /// </summary>
    [Tooltip("Shift the camera vertically when following an unit that came from the left"), Range(-1f, 1f)]
    public float followHorizontalSkewX = 0.6f;
    /// <summary>
    /// Keeps the minimap pull running after the one-frame minimapFollow flag clears, until the
    /// parent is within 0.001 units of the target.
    /// </summary>
    private bool minimapKeepFollowing;

    // minimap following
    [Tooltip("Strength with which the minimap will pull the camera position")]
    [Header("Minimap")]
    public float minimapStrength = 10;
    /// <summary>
    /// Set from outside the class. Only Normal state reads it, and dragging or leaving the position
    /// limits cancels the pull.
    /// </summary>
    internal Vector3 minimapFollowPosition = new Vector3();
    internal bool minimapFollow = false;
    
    //drag momentum
    [Header("Momentum")]
    public float momentumAmount = 20;
    /// <summary>
    /// Momentum is a world-space drag delta that OnDrag springs toward each frame's finger movement
    /// and ApplyMomentum consumes.
    /// </summary>
    [Tooltip("Momentum decay when screen is not held")]
    public float momentumDampen = 10;
    [Tooltip("Momentum decay when screen is held")]
    public float momentumDampenHeld = 20;
    private Vector3 momentum = Vector3.zero;

    //zoom
    [Tooltip("Current zoom (for viewing)")][Header("Zoom")]

    [SerializeField][ReadOnly]
    private float currentZoom = 0;
    /// <summary>
    /// Awake scales minZoom, maxZoom and the starting zooms by the aspect factor. currentZoom
    /// multiplies camDistance, so a zoom of 1 keeps the camera at its scene distance from the
    /// parent.
    /// </summary>
    public float zoomSpeed = 1;
    public float maxZoom = 1;
    public float minZoom = 1;

    /// <summary>
    /// Pinch and scroll spring this toward the last zoom step. After release, ApplyMomentum keeps
    /// subtracting a decaying share from currentZoom.
    /// </summary>
    [Header("Zoom momentum")]
    private float zoomMomentum = 0.0f;
    
    /// <summary>
    /// Overshoot past minZoom beyond this amount is clamped at once, and smaller overshoot only
    /// springs back.
    /// </summary>
    [Tooltip("How far away from the limit we can zoom in")]
    [Header("Zoom limit spring")]
    public float zoomHardLimitIn = 0.05f;
    /// <summary>
    /// The same rule as zoomHardLimitIn, applied past maxZoom.
    /// </summary>
    [Tooltip("How far away from the limit we can zoom out")]
    public float zoomHardLimitOut = 0.01f;
    [Tooltip("Strength with which the zoom returns back to the limits if zoomed in or out too much")]
    public float zoomLimitSpringStrength = 5;
    
    //Zoom changes the viewing angle
    [Tooltip("The camera angle at max zoom (original was 50)"), Header("Zoom angle")]
    public float zoomAngleMax = 60;
    [Tooltip("The camera angle at min zoom (original was 50)")]
    public float zoomAngleMin = 40;
    [Tooltip("The variation between zoomAngleMax and zoomAngleMin at intermediate zoom levels")]
    public AnimationCurve zoomAngleCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    /// <summary>
    /// Spring strength pulling zoomMomentum toward each new zoom step.
    /// </summary>
    public float zoomMomentumAmount = 20;
    [Tooltip("Zoom momentum decay when screen is not held")]
    public float zoomMomentumDampen = 10;
    [Tooltip("Zoom momentum decay when screen is held")]
    public float zoomMomentumDampenHeld = 20;

    [Header("Script transition")]
    public float defaultScriptTransitionTranslationStrength = 5;
    public float defaultScriptTransitionRotationStrength = 5;
    private float scriptTransitionTranslationStrength = 5;
    private float scriptTransitionRotationStrength = 5;

    [Tooltip("How camera interpolates between anchors")]
    public AnimationCurve scriptTransition = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Start transition")]
    // this mode disable zoom, drag and release,
    // we smoothly follow an object during a short time
    [Tooltip("Point to follow when the game starts")] public GameObject followStartPoint = null;
    /// <summary>
    /// OnGameStart waits this many seconds in a coroutine before following followStartPoint.
    /// </summary>
    [Range(0f, 5f), Tooltip("Delay of following the start point when the game starts")]
    public float delayFollowStartPoint = 0.1f;
    [Tooltip("Strength of following the start point when the game starts.")]
    public float followStartPointStrength = 1.5f;
    /// <summary>
    /// Maps normalized transition progress to the blend between startingZoom and
    /// startingTransitionEndZoom in Update.
    /// </summary>
    public AnimationCurve startTransitionZoom = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public float startTransitionTime = 1.25f;
    /// <summary>
    /// True while following the start point. Follow then uses followStartPointStrength, and the
    /// CamState setter clears it when Follow is left.
    /// </summary>
    [SerializeField]
    private bool followingInvokerOnStart;
    public float startingZoom = 1;
    /// <summary>
    /// Also the zoom at which CheckPositionLimits has shrunk the limit box fully to its center.
    /// </summary>
    public float startingTransitionEndZoom = 2.25f;
    public float startTransitionDelay = 0;
    private float startTransitionElapsed = 0;
    private bool startTransitionEnabled;

    /// <summary>
    /// Awake multiplies this by the aspect factor, then scales every zoom bound by one plus the
    /// result.
    /// </summary>
    public float zoomFactor_4_3 = 1;

    [Header("Other")]
    public bool locked = true;
    /// <summary>
    /// Set during cinematics. It blocks drag, scroll, zoom, UpdateZoom and the per-state updates in
    /// LateUpdate, but shake still runs.
    /// </summary>
    public bool lockPosition = false;
	/// <summary>
	/// Checked in Update, which clears it and fires Shake(1, 1) once.
	/// </summary>
	public bool forceShake = false;
    //current camera status
    private Transform camParent;
    /// <summary>
    /// Its z value defines the central axis that Follow measures its vertical correction against.
    /// </summary>
    private Vector3 centerPosition;
    /// <summary>
    /// Horizontal vector from the parent toward the camera's side. UpdateZoom tilts it upward
    /// around camLeft.
    /// </summary>
    private Vector3 camBaseFront;
    private Vector3 camLeft;
    /// <summary>
    /// Camera-to-parent distance at zoom 1, measured in Start.
    /// </summary>
    private float camDistance;
    private bool zoomEnabled = false;
    private bool dragEnabled = false;
    /// <summary>
    /// Plane through camTarget that drag rays are cast onto to get world points under the finger.
    /// </summary>
    private Plane mPlane;
    private Camera cam;
    private VisualManager vm;
    public Simulation simulation;

    /// <summary>
    /// Snapshot taken when a scripted follow begins. time counts seconds since then and feeds the
    /// transition curve.
    /// </summary>
    private struct ScriptCamStart
    {
        public Vector3 camParentPosition;
        public Vector3 transformPosition;
        public Quaternion transformRotation;
        public float time;
    }

    private ScriptCamStart scriptCamStart;

    // drag
    private bool mStarted = false; //for delta;
    /// <summary>
    /// Touch that started the drag. Only this touch's drag and release count.
    /// </summary>
    private int mTouchID = 0;
    private bool mPressed = false; //if screen is held
    /// <summary>
    /// Parent local position at press time. OnDrag casts its rays from here so hit points stay
    /// consistent over one drag.
    /// </summary>
    private Vector3 startCameraPos;
    private Vector3 mLastPos; 
    /// <summary>
    /// Holds a layer index from NameToLayer, not a bitmask. ClickLanes shifts it into a mask.
    /// </summary>
    private LayerMask uiLanesMask;

    private GameObject objToFollow = null;
    /// <summary>
    /// Scripted follow moves the camera to this anchor's position and aims it at
    /// scriptFollowCamTarget.
    /// </summary>
    private Transform scriptFollowCamEye;
    private Transform scriptFollowCamTarget;

    /// <summary>
    /// Poses saved by CinematicSequenceStart and restored by CinematicSequenceEnd when resettedPos
    /// is set.
    /// </summary>
    private Vector3 parentPosSave;
    private Vector3 posSave;
    private Quaternion parentRotSave;
    private Quaternion rotSave;
    private float fovSave;
    private bool resettedPos = false;

    // shake
    private Vector3 shakeDelta;
    private float shakeIntensity;
    private float shakeTime;
    private float shakeTimer;

    private void Awake()
    {
        // Every listener added here must be removed the same way in OnDestroy.
        Instance = this;
        //register for events
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_GAME_START, OnGameStart);
        Messenger<Parameters>.AddListener(MessengerEventsEnum.CAMERA_LOCK, OnCameraLock);
        Messenger<Parameters>.AddListener(MessengerEventsEnum.CAMERA_FOLLOW, OnCameraFollow);
        Messenger<Parameters>.AddListener(MessengerEventsEnum.CAMERA_LOCK_LANE, OnCameraLockLane);
        
        // weird resizing 4_3 to aspect screen hack
        float factor_4_3 = 1.0f - Mathf.InverseLerp(4f / 3f, 16f / 9f, Mathf.Clamp((float)Screen.width / (float)Screen.height, 4f / 3f, 16f / 9f));
        // The screen aspect is clamped to 4:3 through 16:9 and inverted, so the factor is 1 at 4:3
        // and 0 at 16:9 or wider. For 16:10, (1.6 - 1.333) / 0.444 = 0.6 gives a factor of 0.4.
        zoomFactor_4_3 *= factor_4_3;
        // With zoomFactor_4_3 at 1 and a 16:10 screen, every zoom bound is multiplied by 1.4. At
        // 16:9 they stay as set.
        startingZoom *= 1 + zoomFactor_4_3;
        startingTransitionEndZoom *= 1 + zoomFactor_4_3;
        maxZoom *= 1 + zoomFactor_4_3;
        minZoom *= 1 + zoomFactor_4_3;

        //make camera look at object and put it at a certain distance
        cam = GetComponent<Camera>();
        transform.rotation = startingRotation;
    }

    public void CinematicSequenceEnd()
    {
        // Cleared first because UpdateZoom returns early while lockPosition is set.
        lockPosition = false;

        // Restores only if CinematicSequenceStart saved poses. UpdateZoom then recomputes the
        // camera pose from currentZoom around the restored parent.
        if (resettedPos)
        {
            resettedPos = false;
            if (camParent)
            {
                camParent.transform.position = parentPosSave;
                camParent.transform.rotation = parentRotSave;
            }

            transform.position = posSave;
            transform.rotation = rotSave;
            cam.fieldOfView = fovSave;
            UpdateZoom();
        }
    }

    public void CinematicSequenceStart()
    {
        // Saves the parent and camera poses, then zeroes both so cinematic content can place the
        // camera freely, while lockPosition stops the controller's own movement.
        lockPosition = true;
        resettedPos = true;
        
        if (camParent)
        {
            parentPosSave = camParent.transform.position;
            parentRotSave = camParent.transform.rotation;
            camParent.transform.position = Vector3.zero;
            camParent.transform.rotation = Quaternion.identity;
        }

        posSave = transform.position;
        rotSave = transform.rotation;
        fovSave = cam.fieldOfView;
        
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;
    }

    // dreg
    void OnDestroy() {
        // Mirrors the registrations in Awake so events stop reaching a destroyed controller.
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_GAME_START, OnGameStart);
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.CAMERA_LOCK, OnCameraLock);
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.CAMERA_FOLLOW, OnCameraFollow);
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.CAMERA_LOCK_LANE, OnCameraLockLane);
    }

    // Use this for initialization
    void Start () {
        // Working transition strengths start at their defaults until an anchor event overrides
        // them.
        scriptTransitionTranslationStrength = defaultScriptTransitionTranslationStrength;
        scriptTransitionRotationStrength = defaultScriptTransitionRotationStrength;

        // Drag rays are intersected with this plane, which passes through camTarget and faces
        // along its up axis.
        mPlane = new Plane(camTarget.rotation * Vector3.up, camTarget.position);
        centerPosition = camTarget.position;
        // Assigning transform.parent keeps the camera's world position, and the camera is then
        // moved onto the center's x.
        var camParentGO = new GameObject("CamParent");
        camParent = camParentGO.transform;
        camParent.position = centerPosition;
        transform.parent = camParent;
        transform.position = transform.position.WithX(centerPosition.x);

        GetComponent<AudioListener>().MoveComponent(camParentGO);
        
        Vector3 direction = transform.position - camParent.position;
        // The direction's z is forced to zero or below, so the camera arc always opens toward
        // negative z from the parent.
        if (direction.z > 0)
        {
            direction = direction.WithZ(-direction.z);
        }
        camDistance = Vector3.Magnitude(direction);

        // Example: a direction of (0, 0.7, -0.7) gives camLeft (1, 0, 0) and camBaseFront (0, 0,
        // -1), a horizontal vector toward the camera side.
        camLeft = Vector3.Cross(direction.normalized, Vector3.up);
        camBaseFront = Vector3.Cross(Vector3.up, camLeft);
        currentZoom = startingZoom;

        // NGUI sends input events that no UI widget handles to this object, and that is how
        // OnPress, OnDrag, OnClick and OnScroll get called.
        UICamera.fallThrough = gameObject;

        vm = GetComponent<VisualManager>();
        // NameToLayer returns a layer index, or -1 if the layer does not exist.
        uiLanesMask = LayerMask.NameToLayer("UI scenario");

        // Places the camera at the starting zoom, then pulls zoom and position inside the limits.
        UpdateZoom();
        CheckLimits();
    }
	
	// Update is called once per frame
	void Update ()
	{
	    // Stays locked until OnGameStart, so the start transition cannot begin earlier.
	    if (locked)
	    {
	        return;
	    }

		// Force the shake for tests
		if(forceShake)
		{
			forceShake = false;
            Shake(1,1);
		}

        // The flag is computed before elapsed advances, so one more frame runs with elapsed capped
        // at the end. Example with time 1.25 and delay 0: at 0.625 s the curve input is 0.5, and
        // the default ease curve gives zoom lerp(start, end, 0.5). Any user zoom is overwritten
        // each frame until the transition ends.
        if (startTransitionEnabled && startTransitionTime != 0)
        {
            startTransitionEnabled = startTransitionElapsed < startTransitionTime;
            float smoothLerpValue = startTransitionZoom.Evaluate(Mathf.Clamp01((startTransitionElapsed - startTransitionDelay)/startTransitionTime));
            currentZoom = Mathf.Lerp(startingZoom, startingTransitionEndZoom, smoothLerpValue);
            startTransitionElapsed += Time.deltaTime;
            // Because elapsed is capped at startTransitionTime, a positive delay makes the last
            // curve input (time - delay) / time.
            if (startTransitionElapsed >= startTransitionTime)
            {
                startTransitionElapsed = startTransitionTime;
            }
        }
        else
        {
            startTransitionEnabled = false;
        }
	}

    public enum GameState
    {
        GameStart,
        GameStarted,
        GameOver
    }

    private void OnGameStart()
    {
        // Unlocks the camera, enables drag and zoom, and starts the zoom transition that Update
        // drives.
        locked = false;
        gameState = GameState.GameStarted;

        dragEnabled = true;
        zoomEnabled = true;
        startTransitionEnabled = true;
        simulation = GameManager.Instance.GetSimulation();

        cam.fieldOfView = startingFov;

        // The start point is followed only after a delay, so the zoom transition begins first.
        if (followStartPoint)
        {
            // If a target has to be followed at the beggining of the game, start after a couple of seconds
            StartCoroutine(FollowStartPoint(delayFollowStartPoint));
        }
    }

    private IEnumerator FollowStartPoint(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (followStartPoint != null)
        {
            StartFollow(followStartPoint);
            // Set after StartFollow, because the CamState setter clears this flag whenever it runs
            // while already in Follow.
            followingInvokerOnStart = true;
        }
    }

    private void OnGameFinished()
    {
        // Only input is disabled. LateUpdate keeps running follow, momentum and limits.
        gameState = GameState.GameOver;
        dragEnabled = false;
        zoomEnabled = false;
    }

    public void StartFollow(GameObject newObj, bool force = false)
    {
        // Scripted camera states override plain follows unless the caller forces them. UpdateZoom
        // runs right away so the pose matches the current zoom.
        if (CamState != State.ScriptFollowCam || force)
        {
            CamState = State.Follow;
            objToFollow = newObj;
            UpdateZoom();
        }
    }

    public void EndFollow(bool force = false)
    {
        // Only ends a follow unless forced. A forced call from ScriptFollowCam also starts the
        // eased recovery.
        if (CamState == State.Follow || force)
        {
            CamState = State.Normal;
            objToFollow = null;
        }
    }

    public GameObject ObjectToFollow
    {
        get { return objToFollow; }
    }
    
    public void Shake(float intensity, float time)
    {
        // Restarts the shake timer. The offset itself is applied in the parameterless Shake during
        // LateUpdate.
        shakeDelta = Vector3.zero;
        shakeIntensity = intensity;
        shakeTime = time;
        shakeTimer = 0;
    }
    public void OnClick()
    {
        ClickLanes();
    }
    
    // Check for collision with roles, and returns value
    public int ClickLanes()
    {
        // Popups close on every click. The return value is the laneID of the hit HudGenericData,
        // or -1 when nothing is hit, the hit lacks that component, or the game is over.
        if (GameManager.Instance)
        {
            GameManager.Instance.ClosePopups();
        }
        
        int touchedLane = -1;

        if (gameState != GameState.GameOver)
        {
            // Makes NGUI treat a touch that moved past its drag threshold as a drag, not a click.
            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
            // Converts the NGUI event position to viewport coordinates of the UI camera, then
            // casts through this camera at the same viewport point.
            Vector3 inputPos = UICamera.currentCamera.ScreenToViewportPoint(UICamera.lastEventPosition);
            Ray ray = cam.ViewportPointToRay(inputPos);
            RaycastHit rayHit;
            // Shifting the layer index builds the one-layer mask that Physics.Raycast expects.
            if (Physics.Raycast(ray, out rayHit, Mathf.Infinity, 1 << uiLanesMask))
            {
                HudGenericData boxToCheck = rayHit.transform.GetComponent<HudGenericData>();
                if (boxToCheck != null)
                {
                    touchedLane = boxToCheck.laneID;
                    Messenger<int>.Broadcast(MessengerEventsEnum.LANE_CLICK, touchedLane);
                }
            }

            // Every miss, including hits without HudGenericData, broadcasts the no-lane event.
            if (touchedLane == -1)
            {
                Messenger.Broadcast(MessengerEventsEnum.NO_LANE_CLICK);
            }
        }

        return touchedLane;
    }

    //Gets when the screen is held or not
    public void OnPress(bool pressed)
    {
        // Presses are ignored while a scripted camera runs, so no drag state starts then.
        if (camState == State.ScriptFollowCam)
        {
            return;
        }
        if (enabled && NGUITools.GetActive(gameObject) && dragEnabled)
        {
            if (pressed)
            {
                // If we start to drag and the user has 2 fingers pressed then this is a (pinch to) zoom
                if (UICamera.activeTouches.Count == 2)
                {
                    // The finger distance is recorded only when the pinch begins. Later frames in
                    // OnDrag measure their change against it.
                    UICamera.MouseOrTouch t0 = UICamera.activeTouches[0];
                    UICamera.MouseOrTouch t1 = UICamera.activeTouches[1];
                    float zoomDelta = (t0.pos - t1.pos).magnitude;
                    if (!mZooming)
                    {
                        mZooming = true;
                        prevZoomDelta = zoomDelta;
                    }
                }
                else
                {
                    mZooming = false;
                }
                
                // Regular drag
                if (!mPressed)
                {
                    // Only the first press starts a drag. A second finger landing during a drag
                    // keeps the first touch ID and start position.
                    mTouchID = UICamera.currentTouchID;
                    mPressed = true;
                    mStarted = false;
                    momentum = Vector3.zero;

                    // Zoom momentum is kept when a pinch starts, and cleared for a plain
                    // one-finger press.
                    if (!mZooming)
                    {
                        zoomMomentum = 0;
                    }

                    startCameraPos = camParent.localPosition;  
                        //backup camera position at the beginning of the movement
                }
            } 
            else 
            {
                // Regular drag
                if (mPressed && mTouchID == UICamera.currentTouchID)
                {
                    // Only releasing the touch that started the drag ends it, but releasing any
                    // touch ends the pinch.
                    mPressed = false;
                }
               
                // pinch to zoom
                mZooming = false;
            }
        }
    }
    
    private bool mZooming = false;
    private float prevZoomDelta = 0;
    
    // Get called on moving the screen
    // Find near intersection with the z = 0 plane
    // Camera will move aiming at that point, but starting at the point of touch
    public void OnDrag(Vector2 delta)
    {
	    if (lockPosition)
	    {
		    return;
	    }
        
        //close canvas
        GameManager.Instance.ClosePopups();
        
        if (camState == State.ScriptFollowCam)
        {
            return;
        }
        
        // The drag only counts for the touch recorded in OnPress, and only while drag input is
        // enabled.
        if (mPressed && mTouchID == UICamera.currentTouchID && enabled && NGUITools.GetActive(gameObject) && dragEnabled)
        {
            // Manual dragging cancels any minimap pull.
            minimapFollow = false;
            minimapKeepFollowing = false;
            
            // Checking for pinch to zoom
            if (mZooming && UICamera.activeTouches.Count == 2)
            {
                UICamera.MouseOrTouch t0 = UICamera.activeTouches[0];
                UICamera.MouseOrTouch t1 = UICamera.activeTouches[1];
                float zoomDelta = (t0.pos - t1.pos).magnitude;
                // The change in finger distance is scaled by half the screen width. Fingers going
                // from 300 to 400 px apart on a 1000 px screen give 100 / 500 = 0.2, and OnZoom
                // then zooms in by 0.2 * zoomSpeed.
                float delta_ = (zoomDelta - prevZoomDelta) / ((float)Screen.width * 0.5f);
                prevZoomDelta = zoomDelta;
                Vector2 screenPos = (t0.pos + t1.pos) * 0.5f;
                OnZoom(delta_, screenPos);
            }
            
            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

            Vector3 inputPos = UICamera.currentCamera.ScreenToViewportPoint(UICamera.lastEventPosition);
            Vector3 prevParentPos = camParent.localPosition;
            // Casting from the press-time parent position keeps the world point under the finger
            // stable, because the parent's own movement would otherwise shift every later hit
            // point.
            camParent.localPosition = startCameraPos; //pretend we never moved the camera
            
            Ray ray = cam.ViewportPointToRay(inputPos);

            float t = 0.0f;
            // Raycast fails when the ray runs parallel to the plane or points away from it, and
            // then the frame adds no movement.
            if (mPlane.Raycast(ray, out t))
            {
                //in order to maintain the fixed exact distance at the starting touch, we calculate from base
                Vector3 worldPos = ray.GetPoint(t);
                
                // The delta is measured between consecutive hit points, not from the press point.
                Vector3 newDelta = worldPos - mLastPos;
                mLastPos = worldPos;

                if (!mStarted)
                {
                    mStarted = true;
                    newDelta = Vector3.zero;
                }
                // Adjust the delta so the camera stays in the same horizontal position at all angles
                if (newDelta.x != 0 || newDelta.y != 0)
                {
                    newDelta = camParent.InverseTransformDirection(newDelta);
                    newDelta = camParent.TransformDirection(newDelta);
                }
                
                // Momentum springs toward the latest delta, so after release the camera coasts at
                // roughly the last drag speed.
                momentum = NGUIMath.SpringLerp(momentum, newDelta, momentumAmount, Time.deltaTime);

                if (dragEnabled)
                {
                    // The real parent position is restored before moving. Move subtracts the
                    // delta, so a finger moving +1 in x moves the parent -1, keeping the grabbed
                    // point under the finger.
                    camParent.localPosition = prevParentPos;
                    Move(newDelta);
                }

                // Dragging during a follow returns the camera to Normal.
                if (CamState == State.Follow)
                {
                    EndFollow();
                }
            }
        }
    }
    
    private void OnScroll(float delta)
    {
	    if (lockPosition)
	    {
		    return;
	    }
	    
        // The mouse wheel delta goes straight to OnZoom, so a positive value zooms in.
        OnZoom(delta, Input.mousePosition);
    }
    
    private void OnZoom(float delta, Vector3 screenPos)
    {
	    if (lockPosition)
	    {
		    return;
	    }
	    
        //close canvas
        GameManager.Instance.ClosePopups();
        if (camState == State.ScriptFollowCam)
        {
            return;
        }

        if (zoomEnabled)
	    {
            // A positive delta lowers currentZoom, which brings the camera closer. No clamping
            // happens here: CheckZoomLimits springs the value back later.
            float zDelta = delta *zoomSpeed;
		    currentZoom -= zDelta;

            // Momentum springs toward this frame's step, and ApplyMomentum carries it on after
            // release.
            zoomMomentum = NGUIMath.SpringLerp(zoomMomentum, zDelta, zoomMomentumAmount, Time.deltaTime);
            
            UpdateZoom();
	    }
    }

    // Change the Zoom and camera angle after the zoom is done
    // zoom -1 : closest to the lanes
    // zoom 1 : furthest from the lanes
    private void UpdateZoom()
    {
	    if (lockPosition)
	    {
		    return;
	    }
	    
        // InverseLerp clamps the tilt input to the 0 to 1 range. With minZoom 1, maxZoom 3 and
        // currentZoom 2 it gives 0.5, the default ease curve keeps 0.5, and the angle becomes
        // lerp(40, 60, 0.5) = 50 degrees.
        float distance = Mathf.InverseLerp(minZoom, maxZoom, currentZoom);
        float smoothZoomValue = zoomAngleCurve.Evaluate(distance);
        
        // add zoom angle
        float angleDelta = Mathf.Lerp(zoomAngleMin, zoomAngleMax, smoothZoomValue);
        // Rotating the horizontal front around camLeft lifts it above the ground plane. With
        // Start's example vectors and 50 degrees this gives about (0, 0.77, -0.64).
        Vector3 rotatedFront = Quaternion.AngleAxis(angleDelta,camLeft)*(camBaseFront);
        // Unlike the angle, the radius uses currentZoom unclamped, so overshoot past the zoom
        // limits still moves the camera in or out.
        Vector3 position = camParent.transform.position + Vector3.Normalize(rotatedFront)*camDistance*currentZoom;
        Vector3 lookatPoint = camParent.transform.position;
        
        if (recoverFromScriptCam)
        {
            transform.position = NGUIMath.SpringLerp(transform.position, position, scriptTransitionTranslationStrength, Time.deltaTime);
            Quaternion rotation = Quaternion.LookRotation(lookatPoint - transform.position, Vector3.up);
            transform.rotation = NGUIMath.SpringLerp(transform.rotation, rotation, scriptTransitionRotationStrength, Time.deltaTime);

            // Recovery ends once the camera is within 0.1 units (0.01 squared) and 0.1 degrees of
            // the computed pose.
            recoverFromScriptCam = (position - transform.position).sqrMagnitude > 0.01f ||
                Quaternion.Angle(rotation, transform.rotation) > 0.1f;
        }
        else
        {
            // Outside recovery, the camera snaps to the arc point and looks at the parent.
            transform.position = position;
            transform.LookAt(lookatPoint, Vector3.up);
        }
    }

    private void UpdateScriptFollowCam()
    {
        Vector3 target = scriptFollowCamTarget.position;
        // The target's height is replaced with the parent's, so the parent only slides
        // horizontally.
        target.y = camParent.position.y;

        scriptCamStart.time += Time.deltaTime;
        // time is in seconds, and the curve's end key sits at the event's duration. Past that,
        // both positions track the moving target and anchor fully.
        float interpFactor = scriptTransition.Evaluate(scriptCamStart.time);
        camParent.position = Vector3.Lerp(scriptCamStart.camParentPosition, target, interpFactor);

        // Camera position and rotation are set in world space while the parent moves. The camera
        // looks along the line from the anchor to the target.
        transform.position = Vector3.Lerp(scriptCamStart.transformPosition, scriptFollowCamEye.position, interpFactor);
        Quaternion newRot = Quaternion.LookRotation(scriptFollowCamTarget.position - scriptFollowCamEye.position, Vector3.up);
        transform.rotation = Quaternion.Lerp(scriptCamStart.transformRotation, newRot, interpFactor);
    }

    //Return true if all is fine
	bool CheckLimits(){
        // Zoom is corrected first, so the position box below is sized from the corrected zoom.
        CheckZoomLimits();
        return CheckPositionLimits();
	}
	
    // Checks hard limits for zoom, rebounding off hard limits
    // can't go beyond hard limits
	private void CheckZoomLimits()
	{
		var zoomInLimitReached = (currentZoom < minZoom);
        var zoomOutLimitReached = (currentZoom > maxZoom);

        //if reached one of the limits
        if (zoomInLimitReached || zoomOutLimitReached)
        {
            float distance = (zoomInLimitReached) ? (minZoom - currentZoom) : (currentZoom - maxZoom);
            // The overshoot is normalized by the allowed hard margin. Example: maxZoom 2,
            // zoomHardLimitOut 0.01, currentZoom 2.02 gives 0.02 / 0.01 = 2.
            float normalizedDistance = distance / ((zoomOutLimitReached) ? zoomHardLimitOut : zoomHardLimitIn);

            //hard limit - we do not allow going further in that direction than you already have
            // No bounce
            if (normalizedDistance > 1)
            {
                // Zoom-in example: minZoom 1, zoomHardLimitIn 0.05 and currentZoom 0.9 give 0.1 /
                // 0.05 = 2. The zoom is set to 0.95 and then springs toward 1.
                zoomMomentum = 0;
                currentZoom = (zoomOutLimitReached) ? maxZoom + zoomHardLimitOut : minZoom - zoomHardLimitIn;
            }
            //and a soft limit - you can go further, but it's pushed back
            currentZoom = NGUIMath.SpringLerp(currentZoom, (zoomOutLimitReached) ? maxZoom : minZoom, zoomLimitSpringStrength, Time.deltaTime);
            UpdateZoom();
        }
    }

    //Clamp camera position to the limit set by the level designer
    //fixed
    // Attempts to pull camera softly back into the playing field
    // right less than 1, furthest left
    // right over 1, closest right
    // top less than 1 is closest
    // top over 1 is furthest
	private bool CheckPositionLimits()
	{
        //shrink on zoom out to avoid black lines
        //linear scalar
        Vector2 shrinkScalar = ((currentZoom - minZoom) / (maxZoom - minZoom)) * zoomOutLimitShrink;

	    // From minZoom to startingTransitionEndZoom, both corners slide toward the box center, so
	    // at the end zoom the box collapses to the center. Example: corners (0,0,0) and (20,0,10)
	    // at the halfway zoom become (5,0,2.5) and (15,0,7.5).
	    var zoomCenterPos = leftLimit.position + (rightLimit.position - leftLimit.position)/2f;
	    var lowerLeft = Vector3.Lerp(leftLimit.position, zoomCenterPos, Mathf.InverseLerp(minZoom, startingTransitionEndZoom, currentZoom));
	    var upperRight = Vector3.Lerp(rightLimit.position, zoomCenterPos, Mathf.InverseLerp(minZoom, startingTransitionEndZoom, currentZoom));
	    // Min and Max sort the corners per axis, so the box stays valid in any corner order.
	    var zoomLeftLimit = Vector3.Min(lowerLeft, upperRight);
	    var zoomRightLimit = Vector3.Max(lowerLeft, upperRight);
	    // The shrink ratio is not clamped. Its x part narrows the box from both sides, while its y
	    // part is added to both z bounds and so shifts the z range.
	    var leftDownLimit = new Vector2(zoomLeftLimit.x + shrinkScalar.x, zoomLeftLimit.z + shrinkScalar.y);
	    var  rightUpLimit = new Vector2(zoomRightLimit.x - shrinkScalar.x, zoomRightLimit.z + shrinkScalar.y);
	    
        Vector2 camPos = new Vector2(camParent.position.x,camParent.position.z);
        
        // The 0.0001 tolerance counts positions on an edge as inside.
        bool isLeft = leftDownLimit.x >= (camPos.x + 0.0001F);
        bool isBottom = leftDownLimit.y >= (camPos.y + 0.0001F);
        bool isRight = rightUpLimit.x <= (camPos.x - 0.0001F);
        bool isTop = rightUpLimit.y <= (camPos.y - 0.0001F);
        
        // Finds the nearest point of the box: a corner when the parent is outside on both axes, an
        // edge projection when outside on one axis, and camPos itself when inside.
        Vector2 outsidePoint = (isLeft && isBottom) ? leftDownLimit :
                                  ((isRight && isTop) ? rightUpLimit :
                                      ((isLeft && isTop) ? new Vector2(leftDownLimit.x, rightUpLimit.y) :
                                          ((isRight && isBottom) ? new Vector2(rightUpLimit.x, leftDownLimit.y) :
                                              (isLeft ? new Vector2(leftDownLimit.x, camPos.y) :
                                                  (isBottom ? new Vector2(camPos.x, leftDownLimit.y) :
                                                      (isRight ? new Vector2(rightUpLimit.x, camPos.y) :
                                                          (isTop ? new Vector2(camPos.x, rightUpLimit.y) : camPos
                                                          ) ) ) ) ) ) );
        
        // Nothing changes while the parent is inside the box.
        if(outsidePoint != camPos)
        {
            // Leaving the box ends any minimap pull.
            minimapFollow = false;
            // create delta, which is the vector from the limit that is the nearest
            var delta = (outsidePoint - camPos);
            
            //amount of limit overstepped, normalized from 0 to 1
            // gets the distance you are out of bounds
            var hardLimit = hardLimitMin + (hardLimitMax - hardLimitMin)*currentZoom;
            // The ratio compares squared distances. Example: hardLimitMin 10, hardLimitMax 12.5
            // and currentZoom 2 give hardLimit 15, and 7.5 units outside gives 56.25 / 225 = 0.25,
            // a spring strength of 2 + 8 * 0.25 = 4 with the default strengths.
            var normalizedDistance = delta.sqrMagnitude / (hardLimit * hardLimit);

            float softLimitStrength;
            // if you are more than 1 away from the hard limit, then it is... hard
            // otherwise we spring toward soft limit
            if (normalizedDistance > 1)
            {
                //hard limit - we do not allow going further in that direction than you already have
                camPos = outsidePoint - delta.normalized * hardLimit; // position is half visible because of this
                // Past the hard margin, the parent is first set exactly hardLimit away from the
                // edge and then springs back at full strength.
                softLimitStrength = softLimitStrengthMax;
            }
            else
            {
                // Between these two values
                softLimitStrength = softLimitStrengthMin + (softLimitStrengthMax - softLimitStrengthMin) * normalizedDistance;
            }

            // The spring target is the nearest edge point, so the parent settles just on the box
            // edge.
            var toSpringTo = outsidePoint;
            
            //and a soft limit - you can go further, but it's pushed back
            camPos = NGUIMath.SpringLerp(camPos, toSpringTo, softLimitStrength, Time.deltaTime);

            // Set object position
            camParent.position = new Vector3(camPos.x, camParent.position.y, camPos.y);
            
            //true if we are still inside, normalizedDistance<1
            return normalizedDistance < 1;
        }
        
        // Inside the box. UpdateCamPos only runs Follow when this returns true.
        return true;
	}

    // Moves camera based on touch
    void Move(Vector3 worldDelta)
    {
        // Only x and z change, so the parent keeps its height.
        Vector3 pos = camParent.localPosition;
        pos.x -= worldDelta.x;
        pos.z -= worldDelta.z;
        camParent.localPosition = pos;
    }

    void LateUpdate()
    {
        // Runs after every Update, so this frame's transition zoom and the followed object's
        // movement are already applied.
        UpdateCamPos(Time.deltaTime);
    }

    private Vector3 prevPos;

    void UpdateCamPos(float deltaTime){
	    // Does nothing until the game-start event clears locked.
	    if (locked)
	    {
		    return;
	    }
	    
	    // During a cinematic, all state handling is skipped and only shake runs.
	    if (!lockPosition)
	    {
	        switch (CamState)
	        {
	            //Normal state - not following, but
                case State.Normal:
                    
                    // Drag to a target position from a minimap
                    if (minimapFollow || minimapKeepFollowing)
                    {
                        // The parent springs toward the minimap target. After the one-frame flag
                        // clears, minimapKeepFollowing carries the pull until the parent is within
                        // 0.001 units.
                        camParent.position = NGUIMath.SpringLerp(
                            camParent.position, minimapFollowPosition,
                            minimapStrength, deltaTime);

                        minimapKeepFollowing = Vector3.Distance(camParent.position, minimapFollowPosition) >= 0.001f;
                        minimapFollow = false; // turn off after one frame
                    }

                    //adds momentum if drag stops before finger is off the screen
                    ApplyMomentum();

                    //Checks hard and soft limits on camera position
                    CheckLimits();
                    
                    break;

	            // Follow state - tells camera to center in on a gameobject
                case State.Follow:
                    // Following overrides any minimap pull.
                    minimapKeepFollowing = false;
                    minimapFollow = false;
                    // The follow ends when the object is destroyed or its model's health reaches
                    // zero or below.
                    ModelConnection characterComponent =  objToFollow != null ? objToFollow.GetComponent<ModelConnection>() : null;
                    //in the end of the game we switch back to normal camera, because players might win at the place the come from if
                    //we aren't careful
                    if (objToFollow == null || (characterComponent != null && characterComponent.model.health <= 0))
                    {
                        EndFollow();
                        
                        //Checks hard and soft limits on camera position
                        CheckLimits();
                    }
                        //Follow, but prioritize hard and soft limits
                    else
                    {
                        //adds momentum if drag stops before finger is off the screen
                        ApplyMomentum();

                        // The follow pull only runs when the parent is within the hard margin and
                        // the user is not actively dragging. Otherwise momentum and limits move
                        // the camera.
                        bool inside = CheckLimits();
                        
                        if (inside && (!mPressed || UICamera.dragCount <= 0 || !dragEnabled))
                        {
                            Follow();
                        }
                    }
                    break;
                case State.ScriptFollowCam:
                    UpdateScriptFollowCam();
		            break;
	        }

            // update zoom on startTransitionTimes
            if (startTransitionEnabled || recoverFromScriptCam)
            {
                // Zoom changes from input call UpdateZoom directly. This call covers the
                // transition and the recovery, which need an update every frame.
                UpdateZoom();
            }
	    }
        
        // Runs even during a cinematic, so shakes still show.
        Shake();
    }

    private void ApplyMomentum()
    {
        float deltaTime = Time.deltaTime;
        // Apply the momentum
        if (momentum.magnitude >= 0.0001f)
        {
            // Momentum moves the parent only after release. While held it just decays, so the drag
            // itself controls the position.
            if (!mPressed)
            {
                // Dampen the momentum if not pushing touch
                Move(NGUIMath.SpringDampen(ref momentum, momentumDampen, deltaTime));

                // Small leftovers are zeroed so the magnitude check stops running.
                if (momentum.magnitude < 0.0001f)
                    momentum = Vector3.zero;
            }
            else
            {
                // Dampen the momentum if pushing touch towards the same direction
                NGUIMath.SpringDampen(ref momentum, momentumDampenHeld, deltaTime);
            }
        }

        // Zoom momentum follows the same rule: it is subtracted from currentZoom only after
        // release and just decays while held.
        if (Mathf.Abs(zoomMomentum) >= 0.0001f)
        {
            if (!mPressed)
            {
                // Dampen the momentum if not pushing touch
                currentZoom -= MathUtils.SpringDampen(ref zoomMomentum, zoomMomentumDampen, deltaTime);

                if (Mathf.Abs(zoomMomentum) < 0.0001f)
                    zoomMomentum = 0f;
                
                UpdateZoom();
            }
            else
            {
                // Dampen the momentum if pushing touch towards the same direction
                MathUtils.SpringDampen(ref zoomMomentum, zoomMomentumDampenHeld, deltaTime);
            }
        }
    }

    // Shakes the camera when big hits happen
    private void Shake()
    {
        if (shakeTime > 0)
        {
            // Last frame's offset is removed first, so offsets never pile up on the parent.
            camParent.transform.localPosition -= shakeDelta;
            shakeTimer += Time.deltaTime;
            if (shakeTimer < shakeTime)
            {
                float percent = shakeTimer/shakeTime;
                // mod stays 1 for the first 75% of the shake time, then falls linearly to 0. At
                // 87.5% it is 1 - 0.5 = 0.5.
                float mod = 1 - Mathf.Clamp(4 * percent - 3, 0, 1);

                // Each random value is clamped to [-1, 1] before scaling, so the offset never
                // exceeds the intensity on either camera axis.
                float x = Mathf.Clamp(UnityUtils.RandomNormal(1, 0), -1, 1) * shakeIntensity * mod;
                float y = Mathf.Clamp(UnityUtils.RandomNormal(1, 0), -1, 1) * shakeIntensity * mod;

                shakeDelta = x * transform.right + y * transform.up;
                
                camParent.transform.localPosition += shakeDelta;
            }
            else
            {
                shakeTime = 0;
                shakeIntensity = 0;
                shakeTimer = 0;
                shakeDelta = Vector3.zero;
            }
        }
    }

    // Scripts that the camera sould follow are feed in
    // Creates coordinates, then compares the x showing on screen, with the center of the screen (very middle)
    private void Follow()
    {
        // Finds where the camera's forward ray meets the horizontal plane at the parent's height.
        // delta is the offset from the parent to that look point.
        Plane groundPlane = new Plane(Vector3.up, camParent.position);
        float enter;
        groundPlane.Raycast(new Ray(transform.position, transform.forward), out enter);
        Vector3 position = transform.position + transform.forward * enter;
        Vector3 delta = position - camParent.position;
        
        Vector3 newPosition = objToFollow.transform.position;
        // newTarget is the parent position that would put the followed object at the current look
        // point.
        Vector3 newTarget = newPosition - delta;
        
        Vector3 viewportPosCharacter = cam.WorldToViewportPoint(newTarget);
        float center_Z = centerPosition.z;
        Vector3 centerVec = new Vector3(newTarget.x, newTarget.y, center_Z);
        
        // Adding up to the viewport point forms a vertical screen line through the object. It is
        // intersected with the screen image of the central axis, a line along +x at
        // centerPosition's z.
        Vector2 characterVectorPoint = viewportPosCharacter + Vector3.up;
        Vector2 centerPoint = cam.WorldToViewportPoint(centerVec);
        Vector2 centerPoint_Offset = cam.WorldToViewportPoint((centerVec + Vector3.right));
        
        bool isLinesIntersected;
        Vector2 intersectionPoint = MathUtils.LineIntersectionPoint(viewportPosCharacter, characterVectorPoint, centerPoint, centerPoint_Offset, out isLinesIntersected);
        if (isLinesIntersected)
        {
            // When the helper reports true, the object's own point is used, which makes the
            // vertical shift zero.
            intersectionPoint = (Vector2) viewportPosCharacter;
        }
        
        float verticalShift = viewportPosCharacter.y - intersectionPoint.y;
        
        if (objToFollow != null)
        {
            var objToFollowModelConnection = objToFollow.GetComponent<ModelConnection>();
            if (objToFollowModelConnection != null && objToFollowModelConnection.model != null)
            {
                var globals = GameManager.Instance.Globals;
                // Example: posx 50, laneLength 110 and invokerOffset 10 give 50 / 100 = 0.5, and
                // with a skew of 0.6 that is 0.3. Without globals the shift is 0.
                float followHorizontalShift = (globals != null) ?
                    followHorizontalSkewX*(objToFollowModelConnection.model.posx/(globals.laneLength - globals.invokerOffset)) :
                    0f;
                // Units not on the player's team use the right-side shifts, and player units use
                // the left-side ones.
                viewportPosCharacter -= objToFollowModelConnection.model.team != CoreGame.GameUtils.GetPlayerTeam() ?
                    new Vector3(followRightHorizontalShift + followHorizontalShift, followRightVerticalShift + followCenterWeight * verticalShift, 0) :
                    new Vector3(followLeftHorizontalShift + followHorizontalShift, followLeftVerticalShift + followCenterWeight * verticalShift, 0);
            }
        }
          
        // The viewport z from WorldToViewportPoint carries the depth, so this returns a world
        // point along the shifted screen ray.
        Vector3 viewportToWorld = cam.ViewportToWorldPoint(viewportPosCharacter);
        
        Vector3 referenceVector = viewportToWorld - transform.position;
        Vector3 normalizedReferenceVector = referenceVector.normalized;
        float z = Mathf.Cos(Mathf.Deg2Rad * Vector3.Angle(normalizedReferenceVector, Vector3.down));
        // Dividing the camera's height above the parent plane by the cosine of the angle to
        // straight down gives the ray length to that plane. Example: 10 units up at 60 degrees
        // gives 10 / 0.5 = 20.
        float pointDistance = (transform.position.y - camParent.position.y)/z;

        viewportToWorld = transform.position + normalizedReferenceVector * pointDistance;
        viewportToWorld.y = camParent.position.y;
        // Removing the horizontal look offset turns the desired look point into the parent
        // position that produces it.
        viewportToWorld -= Vector3.ProjectOnPlane(delta, Vector3.up);

        // The start-point follow uses its own, typically weaker strength.
        camParent.position = NGUIMath.SpringLerp(camParent.position, viewportToWorld, 
            (followingInvokerOnStart) ? followStartPointStrength : followStrength, Time.deltaTime);
        
        // Stop following start point by checking if the player want to move the camera
        if (followingInvokerOnStart && Vector3.SqrMagnitude(camParent.position - prevPos) <= MathUtils.Sqr(0.01F))
        {
            followingInvokerOnStart = false;
            EndFollow();
        }
        prevPos = camParent.position;
    }

    private void OnCameraLock(Parameters eventParams)
    {
        // time defaults to 0, which means no timed unlock.
        float time = eventParams.ParseFloat("time", 0f);
        // Locking applies the event's zoom and scroll flags, both off unless given, and time > 0
        // re-enables both after that many seconds. CamState is not changed here.
        if (eventParams.ParseBool("locked", true))
        {
            zoomEnabled = eventParams.ParseBool("zoom", false);
            dragEnabled = eventParams.ParseBool("scroll", false);
            if (time > 0)
            {
                StartCoroutine(UnlockCamera(time));
            }
        }
        else
        {
            // An unlock with a time only re-enables input later. An immediate unlock also returns
            // to Normal, which leaves any follow and eases out of a scripted camera.
            if (time > 0)
            {
                StartCoroutine(UnlockCamera(time));
            }
            else
            {
                dragEnabled = true;
                zoomEnabled = true;
                CamState = State.Normal;
            }
        }
    }

    private IEnumerator UnlockCamera(float timeSecs)
    {
        // Each call starts its own coroutine, so overlapping timed unlocks each re-enable input
        // when they end.
        Tutorial.Instance.Log(string.Format("OnCameraUnlock time:{0}", timeSecs));
        yield return new WaitForSeconds(timeSecs);
        dragEnabled = true;
        zoomEnabled = true;
    }

    private void OnCameraFollow(Parameters eventParams)
    {
        string targetName = eventParams.ParseString("target", string.Empty);
        // An empty or missing target ends any follow, including a scripted one, because the call
        // is forced.
        if (!string.IsNullOrEmpty(targetName))
        {
            GameObject target = GameObject.Find(targetName);
            if (target)
            {
                // With an anchor, the camera blends to the anchor's child transform under the
                // target. Without one, it plainly follows the target's position.
                if (eventParams.Contains("anchor"))
                {
                    // follow target's transform with position and rotation
                    // move this anchor transform in the editor and everything follows :)
                    string anchor = eventParams.ParseString("anchor", string.Empty);
                    scriptTransitionTranslationStrength = eventParams.ParseFloat("translationStrength", defaultScriptTransitionTranslationStrength);
                    scriptTransitionRotationStrength = eventParams.ParseFloat("rotationStrength", defaultScriptTransitionRotationStrength);
                    // The curve's end key sits at the event's time, 1 second by default. The
                    // strengths and the curve are replaced even when the anchor is not found.
                    scriptTransition = AnimationCurve.EaseInOut(0, 0, eventParams.ParseFloat("time", 1), 1);
                    Transform anchorTransform = target.transform.Find(anchor);
                    if (anchorTransform != null)
                    {
                        // The current poses are snapshotted so the transition starts from exactly
                        // where the camera is.
                        scriptCamStart.camParentPosition = camParent.position;
                        scriptCamStart.transformPosition = transform.position;
                        scriptCamStart.transformRotation = transform.rotation;
                        scriptCamStart.time = 0;
                        scriptFollowCamTarget = target.transform;
                        scriptFollowCamEye = anchorTransform;

                        // Entering ScriptFollowCam blocks drag, press and zoom input until another
                        // state is set.
                        CamState = State.ScriptFollowCam;
                    }
                    else
                    {
                        Tutorial.Instance.LogWarning(string.Format("OnCameraFollow : anchor '{0}' NOT FOUND", anchor));
                    }

                }
                else
                {
                    // Follow target's position only
                    StartFollow(target, true);
                }
            }
            else
            {
                Tutorial.Instance.LogWarning(string.Format("OnCameraFollow : '{0}' NOT FOUND", targetName));
            }
        }
        else
        {
            EndFollow(true);
        }
    }

    private void OnCameraLockLane(Parameters eventParams)
    {
	    // Lane locks are forwarded only when a VisualManager sits on the same object.
	    if (vm)
	    {
		    vm.laneSelectionController.LockLane(eventParams.ParseString("name", string.Empty));
	    }
    }
}
