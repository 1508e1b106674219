/*
 * Every frame, in the editor too, shrinks the object evenly so its rect fits within the maxWidth
 * and maxHeight fractions of its parent's rect. It never scales above 1.
 */
using UnityEngine;

namespace ZendaTra
{
    [ExecuteInEditMode]
    public class Scaler : MonoBehaviour
    {
        public float maxWidth = 1;
        public float maxHeight = 1;

        void Update()
        {
            var rect = GetComponent<RectTransform>();
            var parentRect = transform.parent == null ? null : transform.parent.GetComponent<RectTransform>();
            var widthScale = 1f;
            var width = rect.rect.width;
            var parentWidth = parentRect != null ? parentRect.rect.width : 0;
            // Example: a parent 800 wide, maxWidth 0.5 and width 500 give 400 / 500 = 0.8. With no
            // parent the scale becomes 0, and a zero width leaves it at 1.
            if (width > 0) widthScale = Mathf.Min(1, parentWidth * maxWidth / width);
            var heightScale = 1f;
            var height = rect.rect.height;
            var parentHeight = parentRect == null ? 0 : parentRect.rect.height;
            if (height > 0) heightScale = Mathf.Min(1, parentHeight * maxHeight / height);
            // The smaller factor is used on both axes to keep the aspect ratio.
            var s = Mathf.Min(widthScale, heightScale);
            transform.localScale = new Vector3(s, s, 1);
        }
    }
}
