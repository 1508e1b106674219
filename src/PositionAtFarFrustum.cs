/*
 * Keeps this object just inside the main camera's near or far clip plane and scaled to fill the
 * frustum there. It recomputes only when camera position or zoom messages arrive from Messenger.
 * It subscribes in Start and unsubscribes in OnDestroy.
 */
using UnityEngine;

using SollaVik;
using Zalvivo;

[ ExecuteInEditMode ]
public class PositionAtFarFrustum : MonoBehaviour {

    public bool isNearPlane = false;
    private Camera cam = null;

    // Use this for initialization
    private void Start() {
        Messenger.AddListener<NCameraPositionChange>(OnCamPosChange);
        Messenger.AddListener<NCameraZoomChange>(OnCamZoomChange);
    }

    private void OnDestroy() {
        Messenger.RemoveListener<NCameraPositionChange>(OnCamPosChange);
        Messenger.RemoveListener<NCameraZoomChange>(OnCamZoomChange);
    }

    private void OnCamPosChange( NCameraPositionChange msg ) 
    {
        UpdatePlane();
    }

    private void OnCamZoomChange( NCameraZoomChange msg ) 
    {
        UpdatePlane();
    }

    private void UpdatePlane()
    {
        if (cam == null) { cam = Camera.main; }

        // The 0.01 offset keeps the object strictly inside the clip range rather than exactly on
        // the clipping boundary.
        float distance = (isNearPlane) ? cam.nearClipPlane + 0.01f : cam.farClipPlane - 0.01f;
        transform.position = cam.transform.position + (cam.transform.forward * distance);

        // Frustum height at distance d is 2·tan(fov/2)·d, so fov 60 and d 100 give about 115.5.
        // Width is that times aspect, and dividing by 10 fits a mesh 10 units across.
        float h = Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad * 0.5f) * distance * 2f;
        transform.localScale = new Vector3(h * cam.aspect, 0f, h) / 10.0f;
    }
}
