using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SyvoTra {
/// <summary>
/// Turns the fingers on the screen (touches, or the left mouse button as one finger) into
/// gestures: finger down/up, click and double click, one-finger drag and two-finger pinch.
/// A drag or pinch, or a press held too long, is never a click.
/// </summary>
public class TouchInputController : MonoBehaviour {
public event Action<Vector3> OnFingerDown;
public event Action OnFingerUp;
public event Action<Vector3, bool> OnInputClick;
public event Action<Vector3> OnDragStart;
public event Action<Vector3, Vector3, Vector3> OnDragUpdate;
public event Action<Vector3, Vector3> OnDragStop;
public event Action<Vector3, float> OnPinchStart;
public event Action<Vector3, float, float> OnPinchUpdate;
public event Action OnPinchStop;

/// <summary>
/// Screen pixels a finger must move before a drag starts.
/// </summary>
[SerializeField]
private float dragStartDistance = 10f;

/// <summary>
/// Longest press, in seconds, that still counts as a click.
/// </summary>
[SerializeField]
private float clickDuration = 0.7f;

/// <summary>
/// Longest time, in seconds, between two clicks of a double click.
/// </summary>
[SerializeField]
private float doubleClickInterval = 0.5f;

private bool wasFingerDown;
private bool isDragging;
private bool isPinching;
/// <summary>
/// Set by a drag or pinch: no click, and no drag after a pinch, until every finger is up.
/// </summary>
private bool isClickPrevented;
private bool hadPinch;
/// <summary>
/// The touch began over a UI object: the UI takes it, so it neither drags nor pinches the view.
/// </summary>
private bool beganOverUI;
private readonly List<RaycastResult> hits = new List<RaycastResult>();
private Vector3 fingerDownPos;
private Vector3 lastFingerPos;
private float fingerDownTime;
private float lastClickTime = -1f;
private float pinchStartDistance;

public void Update() {
    int count = Input.touchCount;
    Vector3 pos = Vector3.zero;
    if (count > 0) {
        pos = TouchPos(0);
    } else if (Input.GetMouseButton(0)) {
        count = 1;
        pos = Input.mousePosition;
    }

    if (count > 0 && !wasFingerDown) {
        fingerDownPos = pos;
        fingerDownTime = Time.realtimeSinceStartup;
        isClickPrevented = false;
        hadPinch = false;
        beganOverUI = IsOverUI(pos);
        if (OnFingerDown != null)
            OnFingerDown(pos);
    }

    if (count >= 2 && !beganOverUI) {
        UpdatePinch(pos, TouchPos(1));
    } else {
        if (isPinching)
            StopPinch();
        if (count == 1 && !hadPinch && !beganOverUI)
            UpdateDrag(pos);
    }

    if (count == 0 && wasFingerDown)
        FingerUp();

    if (count > 0)
        lastFingerPos = pos;
    wasFingerDown = count > 0;
}

private bool IsOverUI(Vector3 pos) {
    EventSystem eventSystem = EventSystem.current;
    if (eventSystem == null)
        return false;
    eventSystem.RaycastAll(new PointerEventData(eventSystem) { position = pos }, hits);
    return hits.Count > 0 && hits[0].gameObject.transform is RectTransform;
}

private Vector3 TouchPos(int index) {
    Vector2 p = Input.GetTouch(index).position;
    return new Vector3(p.x, p.y, 0);
}

private void UpdateDrag(Vector3 pos) {
    if (!isDragging) {
        if (Vector3.Distance(pos, fingerDownPos) <= dragStartDistance)
            return;
        isDragging = true;
        isClickPrevented = true;
        if (OnDragStart != null)
            OnDragStart(fingerDownPos);
    }
    if (OnDragUpdate != null)
        OnDragUpdate(fingerDownPos, pos, Vector3.zero);
}

private void StopDrag() {
    isDragging = false;
    if (OnDragStop != null)
        OnDragStop(lastFingerPos, Vector3.zero);
}

private void UpdatePinch(Vector3 p0, Vector3 p1) {
    Vector3 center = (p0 + p1) * 0.5f;
    float distance = Vector3.Distance(p0, p1);
    if (isDragging)
        StopDrag();

    if (!isPinching) {
        isPinching = true;
        hadPinch = true;
        isClickPrevented = true;
        pinchStartDistance = distance;
        if (OnPinchStart != null)
            OnPinchStart(center, distance);
        return;
    }
    if (OnPinchUpdate != null)
        OnPinchUpdate(center, distance, pinchStartDistance);
}

private void StopPinch() {
    isPinching = false;
    if (OnPinchStop != null)
        OnPinchStop();
}

private void FingerUp() {
    if (isDragging) {
        StopDrag();
    } else if (!isClickPrevented && Time.realtimeSinceStartup - fingerDownTime <= clickDuration) {
        float now = Time.realtimeSinceStartup;
        bool isDoubleClick = lastClickTime >= 0f && now - lastClickTime <= doubleClickInterval;
        // A double click uses up both clicks, so a third one starts over.
        lastClickTime = isDoubleClick ? -1f : now;
        if (OnInputClick != null)
            OnInputClick(lastFingerPos, isDoubleClick);
    }

    if (OnFingerUp != null)
        OnFingerUp();
}
}
}
