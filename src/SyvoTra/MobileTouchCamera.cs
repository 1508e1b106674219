using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Zalvivo;
using Zalvivo.Helpers;
using Zalvivo.Data;
using Zalvivo.Grids;
using Zalvivo.Interfaces;
using SollaVik;

namespace SyvoTra {
[RequireComponent (typeof (TouchInputController))]
public class MobileTouchCamera : MonoBehaviourWrapped {
public CameraBounds bounds;

/// <summary>
/// The main camera that is controlled by this script!
/// </summary>
public Camera Cam {
    get;
    private set;
}

/// <summary>
/// Overrwrite the minimum camera zoom value. The camera will zoom "backwards" when reaching this point.
/// </summary>
public float CamZoomMin {
    set {
        this.camZoomMin = value;
    }
}

/// <summary>
/// Overrwrite the maximum camera zoom value. The camera will zoom "backwards" when reaching this point.
/// </summary>
public float CamZoomMax {
    set {
        this.camZoomMax = value;
    }
}

/// <summary>
/// Overrwrite the allowed camera zoom overshoot margin.
/// </summary>
public float CamOverzoomMargin {
    set {
        this.camOverzoomMargin = value;
    }
}

/// <summary>
/// If true, all user input is ignored
/// </summary>
public bool LockedFromUserInput;

/// <summary>
/// Is the pinch gesture currently is progress?
/// </summary>
public bool IsPinching {
    get;
    private set;
}

/// <summary>
/// Is currently dragging the camera with one finger?
/// </summary>
public bool IsDragging {
    get;
    private set;
}

/// <summary>
///  Gets or sets the camera zoom (FOV for perspective cameras, orthographic size otherwise).
/// </summary>
public float CamZoom {
    get {
        if( Cam.orthographic )
            return Cam.orthographicSize;
        return Cam.fieldOfView;
    }
    set {
        if( Cam.orthographic )
            Cam.orthographicSize = value;
        else
            Cam.fieldOfView = value;
        DispatchZoomEvent();
    }
}

/// <summary>
/// The audio listener that should follow the camera.
/// </summary>
public AudioListener audioListener;

/// <summary>
/// Horizontal plane at y = 0 that screen rays are cast onto for dragging and pinching.
/// </summary>
public Plane RefPlane = new Plane( new Vector3( 0, 1, 0 ), 0 );

public Transform focusPoint;

[SerializeField]
private float camZoomMin = 4.0f;

[SerializeField]
private float camZoomMax = 12.0f;

[SerializeField]
private float camOverzoomMargin = 1.0f;

private TouchInputController touchInputController;

/// <summary>
/// The factor that determines how fast the camera moves.
/// </summary>
[SerializeField]
private float camFollowFactor = 5.0f;

[SerializeField]
private float camZoomSpeed = 3.0f;

/// <summary>
/// Contains the x/y speeds of each MoveCamera call that occurrs during the last frame of the drag gesture.
/// This information can then be used to set "momentum" on the camera to create a smooth camera speed deceleration
/// once the user has released the drag (after lifting his/her finger).
/// </summary>
private List<Vector3> DragCameraMoveVector {
    get;
    set;
}

private Vector3 dragStartCamPos;

/// <summary>
/// If a drag/scroll fingermovement has occurred just prior to releasing the touch input, this
/// variable will accumulate the drag x/y speed (added as force during each timestep until 
/// damp to 0 by autoScrollDamp).
/// </summary>
private Vector3 cameraScrollVelocity;

/// <summary>
/// For each frame update that passes, the camera momentum will be dampen by this factor.
/// </summary>
[SerializeField]
private float autoScrollDamp = 300f;

/// <summary>
/// Real time (since startup) at which the last drag stopped.
/// </summary>
private float timeRealDragStop;

/// <summary>
/// The screen position of the pinch center when a pinch gesture is started. All camera pinch movements are
/// based upon this position.
/// </summary>
private Vector3 pinchCenterStart;

private float pinchStartCamZoomSize;

private Vector3 pinchStartCamPos;
private Vector3 pinchStartIntersectionCenter;
private Vector3 pinchFocusUpdatePos;

/// <summary>
/// Maximum allowed speed the camera is allowed to get.
/// </summary>
private const float autoScrollVelocityMax = 60.0f;

public Transform anchor { get; private set; }
private Vector3 targetPositionClamped = Vector3.zero;
public float boundsZoomScale = 0.7f;
private NCameraZoomChange zoomEvent = new NCameraZoomChange();
private NCameraPositionChange positionEvent = new NCameraPositionChange();
/// <summary>
/// Evaluates to (-1, 0, 1).
/// </summary>
private Vector3 focusPointOffset = (Vector3.left + Vector3.forward) / 2f * 2f;

private float boundsZoomModifier {
    // Scales the allowed radius from boundsZoomScale fully zoomed out (0.7) to 1 fully zoomed in.
    // A factor of 0.5 gives 0.85.
    get { return boundsZoomScale + ZoomToFactor() * (1 - boundsZoomScale); }
}

public void Awake() {
    Cam = GetComponentInChildren<Camera>();

    if (anchor == null)
        anchor = transform.parent;

    touchInputController = GetComponent<TouchInputController>();
    dragStartCamPos = Vector3.zero;
    cameraScrollVelocity = Vector3.zero;

    timeRealDragStop = 0;

    pinchCenterStart = Vector3.zero;
    pinchStartCamZoomSize = 0;
    pinchStartCamPos = Vector3.zero;
            
    DragCameraMoveVector = new List<Vector3>();
    DispatchZoomEvent();


}

private bool isStarted = false;

public void Start() {
    touchInputController.OnInputClick += InputControllerOnInputClick;
    touchInputController.OnDragStart += InputControllerOnDragStart;
    touchInputController.OnDragUpdate += InputControllerOnDragUpdate;
    touchInputController.OnDragStop += InputControllerOnDragStop;
    touchInputController.OnFingerDown += InputControllerOnFingerDown;
    touchInputController.OnFingerUp += InputControllerOnFingerUp;
    touchInputController.OnPinchStart += InputControllerOnPinchStart;
    touchInputController.OnPinchUpdate += InputControllerOnPinchUpdate;
    touchInputController.OnPinchStop += InputControllerOnPinchStop;
    Messenger.AddListener<NPointerDoubleClick>(OnDoubleClick);
    Messenger.AddListener<NLevelLoading>(OnLevelLoading);
    Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
    Messenger.AddListener<NSetupComplete>(OnSetupComplete);
    Messenger.AddListener<CZoomToCoord>(OnZoomToCoord);
    Messenger.AddListener<NLevelBeforeUnloading>(OnLevelBeforeUnloading);
    isStarted = true;
}

public void OnDestroy() {
    // Start may never run, for example when the object is destroyed first, so there are only
    // subscriptions to remove once it has.
    if (isStarted) {
        touchInputController.OnInputClick -= InputControllerOnInputClick;
        touchInputController.OnDragStart -= InputControllerOnDragStart;
        touchInputController.OnDragUpdate -= InputControllerOnDragUpdate;
        touchInputController.OnDragStop -= InputControllerOnDragStop;
        touchInputController.OnFingerDown -= InputControllerOnFingerDown;
        touchInputController.OnFingerUp -= InputControllerOnFingerUp;
        touchInputController.OnPinchStart -= InputControllerOnPinchStart;
        touchInputController.OnPinchUpdate -= InputControllerOnPinchUpdate;
        touchInputController.OnPinchStop -= InputControllerOnPinchStop;
        Messenger.RemoveListener<NPointerDoubleClick>(OnDoubleClick);
        Messenger.RemoveListener<NSetupComplete>(OnSetupComplete);
        Messenger.RemoveListener<NLevelLoading>(OnLevelLoading);
        Messenger.RemoveListener<NLevelLoaded>(OnLevelLoaded);
        Messenger.RemoveListener<NLevelBeforeUnloading>(OnLevelBeforeUnloading);
        Messenger.RemoveListener<CZoomToCoord>(OnZoomToCoord);
    }
}


/// <summary>
/// Sets the camera anchor(!) position.
/// </summary>
private void SetPos(Vector3 pos) {
    // Unity's Vector3 equality is approximate, so a resting camera sends no position events.
    if (anchor.localPosition == pos)
        return;

    anchor.localPosition = pos;
    // One event instance is reused for every dispatch.
    positionEvent.cameraPosition = pos;
    Messenger.Dispatch(positionEvent);
}

/// <summary>
/// Gets the camera anchor(!) position.
/// </summary>
private Vector3 GetPos() {
    return anchor.localPosition;
}

private void DispatchZoomEvent() {
    zoomEvent.cameraZoom = ZoomToFactor();
    zoomEvent.cameraZoomLevel = curZoomLevel;
    Messenger.Dispatch(zoomEvent);
}

public float ZoomToFactor() {
    // Maps camZoomMax to 0 and camZoomMin to 1, clamped. With min 4 and max 12, a zoom of 6 gives
    // 1 - 0.25 = 0.75. An overzoomed value reads as 0 or 1.
    float val = (CamZoom - camZoomMin) / (camZoomMax - camZoomMin);
    return 1 - Mathf.Clamp01(val);
}

private float FactorToZoom(float factor) {
    // Inverse of ZoomToFactor: a factor of 0.2 gives 8 * 0.8 + 4 = 10.4.
    factor = 1 - Mathf.Clamp01(factor);
    return (camZoomMax - camZoomMin) * factor + camZoomMin;
}

private void OnZoomToCoord(CZoomToCoord msg) {

    Vector3 pos = default(Vector3);
    modules.level.Grid.ConvertRealCoordToWorldSpace(msg.coord.x, msg.coord.y, ref pos);
    // SetPos writes anchor.localPosition, so world positions have the anchor parent's position
    // subtracted. Only translation is removed.
    pos = pos - anchor.parent.position;
    ICircuitEntityBehaviour entity;
    if (modules.entities.GetEntityAt<ICircuitEntityBehaviour>(msg.coord, out entity)) {
        if (EntityTypeHelper.GetBaseType(entity.Data.Type) == EntityType.CONSUMER
            || EntityTypeHelper.GetBaseType(entity.Data.Type) == EntityType.CABLE) {
            pos = pos + focusPointOffset;
        }
    }
    SetTargetPosition(GetClampToBoundaries(pos));
    Zoom(FactorToZoom(modules.zoomManager.GetZoomValue(msg.zoomLevel)));
}

public void OnDoubleClick(NPointerDoubleClick msg) {
    if (modules.level.Grid == null)
        return;

    if (msg.pointerData == null)
        return;

    Vector3 newPos;
    RaycastResult sourceRaycast = msg.pointerData.pointerCurrentRaycast;
    newPos = sourceRaycast.worldPosition;
    modules.level.Grid.SnapWorldSpaceToGrid(newPos.x, newPos.z, ref newPos);
    newPos -= anchor.parent.position;
    // Relies on the CameraZoomLevel order: levels below CONSUMER zoom in to DETAIL, and any other
    // level zooms out to OVERVIEW.
    CameraZoomLevel newZoomLevel = curZoomLevel < CameraZoomLevel.CONSUMER ?
        CameraZoomLevel.DETAIL : CameraZoomLevel.OVERVIEW;

    focusPoint.position = newPos + anchor.parent.position;

    if (msg.entity != null) {
        // Double-tapping the focused entity again zooms out and clears the focus. A different
        // entity zooms in on it.
        if (msg.entity == focusEntity) {
            newZoomLevel = CameraZoomLevel.OVERVIEW;
            focusEntity = null;
        }
        else {
            newZoomLevel = CameraZoomLevel.DETAIL;
            focusEntity = msg.entity;
            if (EntityTypeHelper.GetBaseType(msg.entity.Data.Type) == EntityType.CONSUMER || EntityTypeHelper.GetBaseType(msg.entity.Data.Type) == EntityType.CABLE) {
                newPos = newPos + focusPointOffset;
            }
        }
    }

    SetTargetPosition(GetClampToBoundaries(newPos));
    Zoom(FactorToZoom(modules.zoomManager.GetZoomValue(newZoomLevel)));
}

private Zalvivo.Data.CameraZoomLevel curZoomLevel;

private bool updateFocusPoint = false;

private void OnSetupComplete(NSetupComplete msg) {
    modules = msg.modules;
}


private bool active = false;

/// <summary>
/// Handles the level loaded message: resets the target position and activates the camera.
/// </summary>
private void OnLevelLoaded(NLevelLoaded msg) {
    targetPositionClamped = Vector3.zero;
    // Update does nothing until a level has loaded.
    active = true;
}

private void OnLevelBeforeUnloading(NLevelBeforeUnloading msg) {
    active = false;
}
/// <summary>
/// Handles the level loading message: resets zoom and position and unlocks user input.
/// </summary>
private void OnLevelLoading(NLevelLoading msg) {
    // Sets the zoom directly to factor 0.2 (10.4 with the defaults), then makes that value the
    // animation target so no earlier zoom resumes.
    CamZoom = FactorToZoom(0.2f);
    Zoom(CamZoom);
    targetPositionClamped = Vector3.zero;
    SetPos(targetPositionClamped);
    LockedFromUserInput = false;
}

private Zalvivo.Interfaces.IGameEntityBehaviour focusEntity;
private ModuleRefs modules;

public Vector3 GetIntersectionPoint(Ray ray) {
    float distance = 0f;
    bool success = RefPlane.Raycast(ray, out distance);
    if (!success)
        D.Err("Failed to compute intersection between camera ray and reference plane. Make sure the camera Axes are set up correctly.");
    return ray.origin + (ray.direction * distance);
}

public Vector3 GetIntersectionPointUnsafe(Ray ray) {
    float s = Vector3.Dot(RefPlane.normal, ray.origin + ray.direction - ray.origin);
    float t = Vector3.Dot(RefPlane.normal, Vector3.zero - ray.origin) / s;
    return ray.origin + (ray.direction * t);
}

private void UpdatePosition(float deltaTime) {
    Vector3 prePos = GetPos();
    // Moves a fraction deltaTime * camFollowFactor of the remaining distance. At 60 fps with
    // factor 5 that is about 8%, and below 5 fps it jumps straight to the target.
    SetPos(Vector3.Lerp(GetPos(), targetPositionClamped, Mathf.Clamp01(Time.deltaTime * (camFollowFactor))));
    // Stores the negated per-frame velocity and keeps only the last momentumSamplesCount (5)
    // samples. UpdatePosition negates it again when applying momentum, so the camera keeps moving
    // in the dragged direction.
    DragCameraMoveVector.Add((prePos - GetPos()) / Time.deltaTime);
    if (DragCameraMoveVector.Count > momentumSamplesCount)
        DragCameraMoveVector.RemoveAt(0);

    // Converting to Vector2 drops z, which is why GetVelocityFromMoveHistory moves the z speed
    // into y.
    Vector2 offset = (-cameraScrollVelocity * deltaTime);
    Vector3 pos = GetPos();
    pos.x = pos.x + offset.x;
    pos.z = pos.z + offset.y;
    SetPos(GetClampToBoundaries(pos));
}

private void SetTargetPosition(Vector3 newPositionClamped) {
    targetPositionClamped = newPositionClamped;
}

public Vector3 GetClampToBoundaries(Vector3 newPosition) {
    float x = newPosition.x;
    float z = newPosition.z;
    // Keeps the XZ direction and limits the distance from the origin to the zoom-dependent radius.
    // y is left unchanged, and the origin stays at the origin.
    float distance = Mathf.Clamp(Mathf.Sqrt(x * x + z * z), 0, bounds.radius * boundsZoomModifier);
    float angle = Mathf.Atan2(z, x);
    newPosition.x = Mathf.Cos(angle) * distance;
    newPosition.z = Mathf.Sin(angle) * distance;
    return newPosition;
}


private float zoomLevelEnd;
private float zoomLevelStart;
private float zoomLevelTime;

private void Zoom(float value) {
    zoomLevelStart = CamZoom;
    zoomLevelEnd = value;
    zoomLevelTime = Time.time;
}

public void Update() {
    if (!active)
        return;

    // A zoomLevelTime of 0 means no zoom animation is running. Otherwise CamZoom moves linearly
    // from start to end over camZoomSpeed seconds and snaps once within 0.001.
    if (zoomLevelTime != 0) {
        float timePassed = Time.time - zoomLevelTime;
        if (Mathf.Abs(CamZoom - zoomLevelEnd) > 0.001f) {
            CamZoom = Mathf.Lerp(zoomLevelStart, zoomLevelEnd, timePassed / camZoomSpeed);
        }
        else {
            CamZoom = zoomLevelEnd;
            zoomLevelTime = 0;
        }
        // The zoom level is only recomputed while a zoom animation runs.
        curZoomLevel = modules.zoomManager.GetZoomLevel(ZoomToFactor());
    }

    if (updateFocusPoint) {
        // Only while dragging in DETAIL does the focus point follow the anchor, minus the entity
        // offset.
        focusPoint.position = anchor.position - focusPointOffset;
    }

    UpdatePosition(Time.deltaTime);

    // Only clamp the zoom level when not pinching or dragging.
    // This makes the zoom act like a nice "rubber edge" at the zoom limit boundaries.
    if (!IsPinching && !IsDragging) {
        // zoomLevelEnd only lies outside the limits after a pinch. Each frame it is pulled back by
        // overshoot times 20 times deltaTime, capped at the full overshoot. With max 12, end 12.8
        // and 60 fps, the correction is about 0.27, giving 12.53.
        float overshoot = 0;
        if (zoomLevelEnd > camZoomMax)
            overshoot = zoomLevelEnd - camZoomMax;
        else if (zoomLevelEnd < camZoomMin)
            overshoot = zoomLevelEnd - camZoomMin;

        if (!Mathf.Approximately(overshoot, 0)) {
            float zoomCorrection = Mathf.Lerp(0, overshoot, zoomBackSpringFactor * Time.deltaTime);
            if (Mathf.Abs(zoomCorrection) > Mathf.Abs(overshoot))
                zoomCorrection = overshoot;
            Zoom(zoomLevelEnd - zoomCorrection);
        }
    }
}

/// <summary>
/// The factor determining how quickly the camera will accelerate back to its zoom limit.
/// </summary>
private const float zoomBackSpringFactor = 20f;

public void FixedUpdate() {
    // Momentum loses autoScrollDamp * fixedDeltaTime of speed per step along its own direction.
    // The loss ramps in over the first 0.5 s after the drag stops. When the loss would reach or
    // pass the current speed, it stops at zero instead of reversing.
    if (cameraScrollVelocity.sqrMagnitude >float.Epsilon) {
        float time = Time.realtimeSinceStartup - timeRealDragStop;
        float timeMod = Mathf.Clamp01(time * 2f);

        Vector3 velocityMod = timeMod * cameraScrollVelocity.normalized * autoScrollDamp * Time.fixedDeltaTime;
        if (velocityMod.sqrMagnitude >= cameraScrollVelocity.sqrMagnitude) {
            cameraScrollVelocity = Vector3.zero;
            return;
        }
        cameraScrollVelocity -= velocityMod;
    }
}

private void InputControllerOnFingerDown(Vector3 pos) {
    cameraScrollVelocity = Vector3.zero;
}

private void InputControllerOnFingerUp() {
    isLocked = false;
}



private Vector3 GetDragVector(Vector3 dragPosStart, Vector3 dragPosCurrent) {
    Vector3 p1 = this.GetIntersectionPoint(Cam.ScreenPointToRay(dragPosStart));
    Vector3 p2 = this.GetIntersectionPoint(Cam.ScreenPointToRay(dragPosCurrent));
    return p2 - p1;
}


private Vector3 GetVelocityFromMoveHistory() {
    Vector3 velocity = Vector3.zero;
    if (DragCameraMoveVector.Count > 0) {
        for (int i = 0; i < DragCameraMoveVector.Count; ++i) {
            velocity += DragCameraMoveVector[i];
        }
        velocity /= DragCameraMoveVector.Count;
    }
    ////flip the y/z axes for unity game world
    velocity.y = velocity.z;
    velocity.z = 0;
    return velocity;
}

/// <summary>
/// Some drag gesture has just started!
/// </summary>
private void InputControllerOnDragStart(Vector3 dragPosStart) {
    if (LockedFromUserInput)
        return;
    // isLocked is set by LockPanning and cleared on finger up, so panning stays blocked until the
    // finger lifts.
    if (!isLocked) {
        cameraScrollVelocity = Vector3.zero;
        dragStartCamPos = GetPos();
        IsDragging = true;
        DragCameraMoveVector.Clear();
    }
}

/// <summary>
/// During a single drag gesture...
/// </summary>
private void InputControllerOnDragUpdate(Vector3 dragPosStart, Vector3 dragPosCurrent, Vector3 correctionOffset) {
    if (LockedFromUserInput) {
        // Clearing the history leaves no momentum for the drag stop.
        DragCameraMoveVector.Clear();
        return;
    }
    // Any drag clears the focused entity, so the next double tap on it zooms in again.
    focusEntity = null;
    if (!isLocked) {
        if (curZoomLevel == CameraZoomLevel.DETAIL)
            updateFocusPoint = true;
        Vector3 dragDistance = GetDragVector(dragPosStart, dragPosCurrent + correctionOffset);

        // The target is measured from the camera position at drag start rather than accumulated
        // per update, so repeated updates do not drift.
        SetTargetPosition(GetClampToBoundaries(dragStartCamPos - dragDistance));
    }
}

/// <summary>
/// Ends the gesture. Called when no more touches are available on the InputController.
/// </summary>
private void InputControllerOnDragStop(Vector3 dragStopPos, Vector3 dragFinalMomentum) {
    updateFocusPoint = false;
    if (!isLocked) {
        cameraScrollVelocity = GetVelocityFromMoveHistory();
        // Squared magnitudes avoid a square root and cap the release speed at 60.
        if (cameraScrollVelocity.sqrMagnitude >= (autoScrollVelocityMax * autoScrollVelocityMax)) {
            cameraScrollVelocity = cameraScrollVelocity.normalized * autoScrollVelocityMax;
        }
    }
    timeRealDragStop = Time.realtimeSinceStartup;
    IsDragging = false;
    DragCameraMoveVector.Clear();
}

private void InputControllerOnPinchStart(Vector3 pinchCenter, float pinchDistance) {
    if (LockedFromUserInput)
        return;
    pinchCenterStart = pinchCenter;
    pinchStartCamZoomSize = CamZoom;
    pinchStartCamPos = GetPos();
    pinchStartIntersectionCenter = GetIntersectionPoint(Cam.ScreenPointToRay(pinchCenter));
    pinchFocusUpdatePos = Vector3.zero;
    IsPinching = true;
}

private void InputControllerOnPinchUpdate(Vector3 pinchCenter, float pinchDistance, float pinchStartDistance) {
    if (LockedFromUserInput) {
        InputControllerOnPinchStop();
        return;
    }
    // Pinch zoom scales inversely with the finger spread, so spreading the fingers zooms in.
    // Starting at 8 with fingers 100 px apart, 200 px gives 4. The 0.0001 floor keeps a zero
    // distance from dividing by zero.
    float camZoomSize = pinchStartCamZoomSize * (pinchStartDistance / Mathf.Max(pinchDistance, 0.0001f));
    // The range reaches camOverzoomMargin past both limits (3 to 13 with the defaults), so Update
    // can spring back after release.
    camZoomSize = Mathf.Clamp(camZoomSize, camZoomMin - camOverzoomMargin, camZoomMax + camOverzoomMargin);
    float zoomDelta = CamZoom - camZoomSize;
    // Setting CamZoom and then Zoom with the same value makes the animation's start and end equal.
    // Update's lerp then holds this size instead of pulling toward an older target.
    CamZoom = camZoomSize;
    Zoom(camZoomSize);
    Vector3 p1 = GetIntersectionPoint(Cam.ScreenPointToRay(pinchCenterStart));
    Vector3 p2 = GetIntersectionPoint(Cam.ScreenPointToRay(pinchCenter));

    // Shifting by how far the world point under the pinch centre has moved keeps that point under
    // the fingers while they pan.
    Vector3 pinchCenterDragDeltaFromStart = p2 - p1;
    Vector3 screenCenter = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
    Vector3 screenCenterWorld = GetIntersectionPoint(Cam.ScreenPointToRay(screenCenter));
    Vector3 screenFocusPointDeltaFromStart = pinchStartIntersectionCenter - screenCenterWorld;
    // This is the relative size change of this update, with its sign flipped. It accumulates over
    // the whole pinch, moving the target along the line between the world point under the pinch
    // start and the screen centre.
    float pinchFocusDeltaFactor = (1f / CamZoom) * -zoomDelta;
    pinchFocusUpdatePos += screenFocusPointDeltaFromStart * pinchFocusDeltaFactor;
    SetTargetPosition(GetClampToBoundaries(pinchStartCamPos - pinchCenterDragDeltaFromStart - pinchFocusUpdatePos));
}

private void InputControllerOnPinchStop() {
    IsPinching = false;
    // Drops samples gathered during the pinch.
    DragCameraMoveVector.Clear();
}

#region Single Button events
/// <summary>
/// Called when not performing any other gestures.
/// </summary>
private void InputControllerOnInputClick(Vector3 clickPosition, bool isDoubleClick) {
    if (LockedFromUserInput)
        return;
    Ray ray = Cam.ScreenPointToRay(clickPosition);
    RaycastHit hit3D;
    if (OnPickItem != null && Physics.Raycast(ray, out hit3D)) {
        OnPickItem.Invoke(hit3D);
    }
    if (OnPickItem2D != null) {
        RaycastHit2D hit2D = Physics2D.Raycast(ray.origin, ray.direction);
        // RaycastHit2D converts to true only when a collider was hit.
        if (hit2D)
            OnPickItem2D.Invoke(hit2D);
    }
}

private UnityEventWithRaycastHit OnPickItem;
private UnityEventWithRaycastHit2D OnPickItem2D;
private bool isLocked;

#endregion

/// <summary>
/// The number of values that will be stored in the velocity history.
/// </summary>
private const int momentumSamplesCount = 5;

public void LockPanning() {
    isLocked = true;
}
}
}
