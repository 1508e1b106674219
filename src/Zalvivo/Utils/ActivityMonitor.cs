using System;
using System.Collections;
using SollaVik;
using UnityEngine;
using Zalvivo.Helpers;

namespace Zalvivo.Utils
{
    /// <summary>
    /// While a level is loaded, counts real seconds since the last input (a touch, a mouse button, the
    /// back key or a pointer press). After DefaultData.returnToMenuSeconds it calls back
    /// once, then waits for input again. Zero seconds turns it off.
    /// </summary>
    public class ActivityMonitor
    {
        private Action onInactive;
        private float returnToMenuSeconds;
        private float lastInputTime;
        private bool levelLoaded;
        private bool fired;

        public ActivityMonitor()
        {
            Messenger.AddListener<NDefaultDataLoaded>(OnDefaultsLoaded);
            Messenger.AddListener<NSetupComplete>(OnSetupComplete);
            Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
            Messenger.AddListener<NLevelUnloading>(OnLevelUnloading);
            Messenger.AddListener<NPointerDown>(OnPointerDown);
        }

        public void OnInactive(Action callback)
        {
            onInactive = callback;
        }

        private void OnDefaultsLoaded(NDefaultDataLoaded msg)
        {
            returnToMenuSeconds = msg.data.returnToMenuSeconds;
        }

        private void OnSetupComplete(NSetupComplete msg)
        {
            // Ticks every frame, paused or not, so idle time is real time; from a coroutine rather than the
            // level's OnUpdate, whose other listeners would still run on the unloaded level.
            Run.Coroutine(Tick());
        }

        private IEnumerator Tick()
        {
            while (true)
            {
                Update();
                yield return null;
            }
        }

        private void OnLevelLoaded(NLevelLoaded msg)
        {
            levelLoaded = true;
            Active();
        }

        private void OnLevelUnloading(NLevelUnloading msg)
        {
            levelLoaded = false;
        }

        private void OnPointerDown(NPointerDown msg)
        {
            Active();
        }

        private void Active()
        {
            lastInputTime = Time.realtimeSinceStartup;
            fired = false;
        }

        private void Update()
        {
            if (Input.touchCount > 0 || Input.GetMouseButton(0) || Input.GetKey(KeyCode.Escape))
                Active();

            if (!levelLoaded || fired || returnToMenuSeconds <= 0f || onInactive == null)
                return;

            if (Time.realtimeSinceStartup - lastInputTime >= returnToMenuSeconds)
            {
                fired = true;
                onInactive();
            }
        }
    }
}
