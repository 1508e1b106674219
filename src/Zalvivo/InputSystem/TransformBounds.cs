using UnityEngine;

namespace Zalvivo.InputSystem
{
    /// <summary>
    /// Keeps a target (the node map camera) within the bounds given by this object's local
    /// position and scale, in the target's parent space, along x. A camera's half view width is
    /// kept inside too. While the pointer moves the target may pass the edge; after that it eases
    /// back in.
    /// </summary>
    public class TransformBounds : MonoBehaviour
    {
        [SerializeField] private Transform target;
        [SerializeField] private float returnSpeed = 10f;

        private Camera targetCam;
        private bool pointerMoved;

        public bool isOutsideBounds { get; private set; }

        private void Awake()
        {
            targetCam = target.GetComponent<Camera>();
        }

        public Bounds GetBounds()
        {
            return new Bounds(transform.localPosition, transform.localScale);
        }

        /// <summary>
        /// Called every frame the pointer pans the target; no pull back happens that frame.
        /// </summary>
        public void OnPointerMove(Vector2 delta)
        {
            pointerMoved = true;
        }

        private void LateUpdate()
        {
            Bounds bounds = GetBounds();
            float halfView = targetCam != null && targetCam.orthographic ? targetCam.aspect * targetCam.orthographicSize : 0f;
            float min = bounds.center.x - bounds.extents.x + halfView;
            float max = Mathf.Max(min, bounds.center.x + bounds.extents.x - halfView);

            Vector3 pos = target.localPosition;
            float inside = Mathf.Clamp(pos.x, min, max);
            isOutsideBounds = pos.x != inside;

            if (isOutsideBounds && !pointerMoved)
            {
                pos.x = Mathf.Lerp(pos.x, inside, Mathf.Clamp01(returnSpeed * Time.deltaTime));
                // Snaps once close, so the target comes to rest inside.
                if (Mathf.Abs(pos.x - inside) < 0.01f)
                    pos.x = inside;
                target.localPosition = pos;
            }
            pointerMoved = false;
        }
    }
}
