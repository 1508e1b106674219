/*
 * Captures one camera frame as JPEG bytes. Capture wakes the singleton and runs a coroutine that
 * renders into a render texture, copies the pixels into a texture, encodes them and hides the
 * object again.
 */
using System;
using System.Collections;
using UnityEngine;

public class CaptureImage : MonoBehaviour
{
    Camera cam;
    public int width = 500;
    public int height = 400;
    public RenderTexture rtex;
    [NonSerialized]
    public Texture2D t2d;

    Rect captureRect;

    public static CaptureImage instance {
        get;
        private set;
    }

    private void Awake() {
        instance = this;
        captureRect = new Rect(0, 0, width, height);
        cam = GetComponent<Camera>();
        gameObject.SetActive(false);
    }

    IEnumerator Blit(Action<byte[]> callback) {
        if (rtex == null) rtex = new RenderTexture(width, height, 0);
        if (t2d == null) t2d = new Texture2D(width, height, TextureFormat.RGB24, false);

        RenderTexture.active = rtex;
        cam.targetTexture = rtex;
        // Waits a frame so the camera has rendered into rtex before ReadPixels reads the active
        // target.
        yield return null;
        RenderTexture.active = rtex;

        t2d.ReadPixels(captureRect, 0, 0);
        t2d.Apply();

        rtex.DiscardContents();
        callback(t2d.EncodeToJPG(75));
        RenderTexture.active = null;
        instance.gameObject.SetActive(false);
    }

    public static void Capture(Action<byte[]> callback) {
        // Activation comes first because coroutines can't start on an inactive object.
        instance.gameObject.SetActive(true);
        instance.StartCoroutine(instance.Blit(callback));
    }
}
