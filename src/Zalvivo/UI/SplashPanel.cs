/*
 * Plays a splash sequence on its canvas, then reveals the menu and hides itself. Show sizes the
 * splash container to twice the screen height in canvas units and parks the menu one screen below.
 * 0.1 s later, StartSplash slides the splash up one screen after a 2 s delay. ToMenu then waits 3
 * s before moving the splash up another screen and the menu into place, then sets splashCompleted
 * and disables the canvas.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Zalvivo.UI
{
    [RequireComponent(typeof(CanvasScaler))]
    public class SplashPanel : MonoBehaviour
    {
        public bool didSplash;
        public bool splashCompleted;

        public CanvasScaler canvasScaler;
        public RectTransform splashContainer;
        public RectTransform menuContainer;

        public UnityEvent onSplashStart;
        public UnityEvent onSplashReset;

        private Canvas canvas;
        private float screenHeight = 1024;

        private void Awake()
        {
            canvas = GetComponent<Canvas>();
            canvasScaler = GetComponent<CanvasScaler>();
            Hide();
        }

        public void Show()
        {
            didSplash = true;
            canvas.enabled = true;

            // Converts screen pixels to canvas units, e.g. 1536 / 1.5 = 1024.
            screenHeight = Screen.height / canvasScaler.scaleFactor;
            splashContainer.sizeDelta = new Vector2(0, screenHeight * 2);
            onSplashReset.Invoke();

            menuContainer.anchoredPosition = new Vector2(0, -screenHeight);

            // Called by name, so renaming StartSplash breaks this call.
            Invoke("StartSplash", .1f);
        }

        private void ToMenu()
        {
            onSplashStart.Invoke();

            splashContainer
                .DOAnchorPos(new Vector2(0, screenHeight * 2), 1f)
                .SetDelay(3f)
                .SetEase(Ease.InOutSine);

            menuContainer
                .DOAnchorPos(new Vector2(0, 0), 1f)
                .SetDelay(3f)
                .SetEase(Ease.InOutSine)
                .OnComplete(() =>
                {
                    splashCompleted = true;
                    Hide();
                });
        }

        private void Hide()
        {
            canvas.enabled = false;
        }

        private void StartSplash()
        {
            splashContainer
                .DOAnchorPos(new Vector2(0, screenHeight), 1f)
                .SetDelay(2f)
                .SetEase(Ease.InOutSine)
                .OnComplete(ToMenu);
        }
    }
}
