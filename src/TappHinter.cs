/*
 * Keeps a tap marker over a target named by a marker message, using the same placement as the
 * swipe marker but with no animator. The target is a UI element, a scene object's transform or a
 * fixed world point. A show message stores the matching position function in calculator.
 * SetPosition applies that function's result plus the message's offset, immediately and again on
 * every camera zoom or move notification. Hide, level load and level unload deactivate the object
 * and null calculator, so later camera notifications do nothing. modules must be set by
 * NSetupComplete before a show message arrives.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalvivo;
using Zalvivo.Sim;
using SollaVik;

public class TappHinter : UIBehaviour
{
    Transform targetWorld;
    Vector3 targetWorldVector;
    RectTransform targetUIElement;
    Vector2 offset;
    public CanvasScaler canvasScaler;
    ModuleRefs modules;
    /// <summary>
    /// Null whenever the marker is hidden; set only by OnUpdateMarker.
    /// </summary>
    Func<Vector2> calculator;

    protected override void Awake()
    {
        base.Awake();

        // Registered before the object deactivates itself at the end of Awake, so a later show
        // message is what turns it on.
        Messenger.AddListener<CUpdateTappMarker>(OnUpdateMarker);
        Messenger.AddListener<NLevelLoading>(OnLevelLoading);
        Messenger.AddListener<NLevelUnloading>(OnLevelUnloading);

        Messenger.AddListener<NCameraZoomChange>((msg) => { SetPosition(); });
        Messenger.AddListener<NCameraPositionChange>((msg) => { SetPosition(); });
        Messenger.AddListener<NSetupComplete>(OnSetupComplete);

        gameObject.SetActive(false);
        calculator = null;
    }

    void OnSetupComplete(NSetupComplete msg)
    {
        modules = msg.modules;
    }

    void OnLevelUnloading(NLevelUnloading msg)
    {
        gameObject.SetActive(false);
        calculator = null;
    }

    void OnLevelLoading(NLevelLoading msg)
    {
        gameObject.SetActive(false);
        calculator = null;
    }

    void OnUpdateMarker(CUpdateTappMarker msg)
    {
        if (msg.show)
        {
            Point coord = Point.zero;

            if (msg.entity != null)
            {
                targetWorld = msg.entity.transform;
                calculator = CalcTargetWorldPos;
                modules.level.Grid.ConvertWorldSpaceToReal(targetWorld.position.x, targetWorld.position.z, ref coord);
            }
            else
            {
                targetWorldVector = msg.targetVector;
                calculator = CalcTargetWorldVectorPos;
                modules.level.Grid.ConvertWorldSpaceToReal(targetWorldVector.x, targetWorldVector.z, ref coord);
            }

            // Checked after the world branch, so a UI element overrides any world target in the
            // same message.
            if (msg.uiElement != null)
            {
                targetUIElement = msg.uiElement;
                calculator = CalcTargetUIElementPos;
            }

            offset = msg.ssOffsett;
            // Placed before activation so the marker does not appear for a frame at its old
            // position.
            SetPosition();
            gameObject.SetActive(true);
            Canvas.ForceUpdateCanvases();
        }

        else
        {
            gameObject.SetActive(false);
            calculator = null;
        }
    }

    void SetPosition()
    {
        if (calculator == null) return;

        Vector2 pos = calculator() + offset;
        (transform as RectTransform).anchoredPosition = pos;
    }

    Vector2 CalcTargetWorldPos()
    {
        return Camera.main.WorldToScreenPoint(targetWorld.position) / canvasScaler.scaleFactor;
    }

    Vector2 CalcTargetWorldVectorPos()
    {
        return Camera.main.WorldToScreenPoint(targetWorldVector) / canvasScaler.scaleFactor;
    }

    Vector2 CalcTargetUIElementPos()
    {
        // Moves the reference point from the pivot to the rect's center, e.g. pivot (0, 0) on a
        // 100x40 rect adds (50, 20).
        Vector2 pivotOffset = new Vector2(0.5f - targetUIElement.pivot.x, 0.5f - targetUIElement.pivot.y);
        Vector2 size = new Vector2(targetUIElement.rect.width * pivotOffset.x, targetUIElement.rect.height * pivotOffset.y);
        return (Vector2)targetUIElement.position / canvasScaler.scaleFactor + size;
    }
}
