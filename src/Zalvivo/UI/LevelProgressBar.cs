/*
 * Shows score updates as a horizontal bar whose X scale is the progress. A cap follows its end,
 * both take a state colour, and a hint text is shown beside them. Spark particles sit by the cap
 * and burst when a progress-audio message reports a positive sequence delta.
 */
using DG.Tweening;
using SollaVik;
using UnityEngine;
using UnityEngine.UI;

namespace Zalvivo.UI
{
    public class LevelProgressBar : MonoBehaviour
    {
        public ParticleSystem sparks;
        public Image progressBar;
        public Image progressBarCap;
        public Text hintText;

        private Vector3[] corners;

        void Awake()
        {
            corners = new Vector3[4];
        }

        void Start()
        {
            Messenger.AddListener<NScoreUpdated>(OnScoreUpdated);
            Messenger.AddListener<NTriggerProgressAudio>(OnProgressAudio);

            sparks.Stop();
        }

        void OnScoreUpdated(NScoreUpdated msg)
        {
            // Updates are ignored while game time is paused.
            if (progressBar == null || HyperTime.paused)
                return;

            var rt = progressBar.rectTransform;

            var cap = progressBarCap.rectTransform;
            var scale = rt.localScale;

            // NaN progress counts as 0, so the bar collapses instead of taking a NaN scale.
            scale.x = !float.IsNaN(msg.progress) ? msg.progress : 0;
            rt.localScale = scale;

            var pos = cap.localPosition;
            var barPos = rt.localPosition;
            pos.x = barPos.x;
            // The cap sits at the bar's position plus its scaled width, so a 400-wide bar at
            // progress 0.25 puts it 100 units right of that position.
            pos.x = pos.x + rt.rect.width * rt.localScale.x;
            cap.localPosition = pos;

            Color color;

            // Inactive is black, a positive delta is green, and a zero or negative delta is red.
            if (!msg.isActive)
            {
                color = Color.black;
            }
            else if (msg.delta > 0)
            {
                color = ColorManager.instance.green;
            }
            else if (msg.delta < 0)
            {
                color = ColorManager.instance.red;
            }
            else
            {
                color = ColorManager.instance.red;
            }

            progressBar.color = color;
            progressBarCap.color = color;

            hintText.text = msg.hint;

            // Corners are zeroed before GetWorldCorners refills them; index 3 is the bottom-right
            // corner.
            ClearCorners();
            cap.GetWorldCorners(corners);

            // The sparks go 15 units right of and above that corner, converted from screen to
            // world space at depth 20 by the main camera.
            sparks.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(corners[3].x + 15, corners[3].y + 15, 20));
            
        }

        void ClearCorners()
        {
            for (int i = 0, iLen = corners.Length; i < iLen; ++i)
            {
                corners[i] = Vector3.zero;
            }
        }

        void OnProgressAudio(NTriggerProgressAudio msg)
        {
            if(msg.sequenceDelta > 0)
            {
                // Emits value × 50 particles rounded down, so 0.5 gives 25; a sequence delta of
                // zero or less emits none.
                sparks.Emit(Mathf.FloorToInt(msg.value * 50));
            }
        }
    }
}
