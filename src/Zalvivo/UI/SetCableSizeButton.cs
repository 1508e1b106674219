/*
 * A build-size button that dispatches CSetEntityBuildSize for its size when pressed and animates
 * in response to messages. When any size is chosen, the chosen button slides to its rest position
 * and the others shift right. Currency updates for the matching size set its count, enable state
 * and pill color with a punch animation, and a shortage of currency shakes it. In the editor the
 * pill is hidden and the button stays interactable.
 */
using DG.Tweening;
using SollaVik;
using Zalvivo.Data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zalvivo.UI
{
    public class SetCableSizeButton : UIButton
    {
        [SerializeField, EnumFlagsField]
        public EntityType size;
        public Text label;

        public Color green;
        public Color red;
        public Image pill;

        private Button button;
        private RectTransform _rect;

        //UI animation helpers
        private int lastAmount;
        private CanvasScaler _canvasScaler;
        private LayoutElement layoutElement;

        protected override SollaVik.Message CreateMessage(PointerEventData pointerData)
        {
            var msg = new CSetEntityBuildSize();
            msg.size = size;
            return msg;
        }

        private void Awake()
        {
            Messenger.AddListener<CSetEntityBuildSize>(Selected);
            Messenger.AddListener<NCurrencyUpdated>(OnCurrencyUpdated);
            Messenger.AddListener<NNotEnoughCurrency>(OnNotEnoughCurrency);

            button = gameObject.GetComponent<Button>();
            // The parent's LayoutElement lets Hide take the button's slot out of the layout.
            layoutElement = transform.parent.GetComponent<LayoutElement>();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            layoutElement.ignoreLayout = true;
        }

        public void Show()
        {
            pill.gameObject.SetActive(!UIPanelEditor.inEditor);
            gameObject.SetActive(true);
            layoutElement.ignoreLayout = false;
        }

        private void OnCurrencyUpdated(NCurrencyUpdated msg)
        {
            pill.gameObject.SetActive(!UIPanelEditor.inEditor);
            if (UIPanelEditor.inEditor)
            {
                interactable = true;
                return;
            }

            if (msg.type.IsSameSizeAs(size))
            {
                label.text = msg.amount.ToString();

                // Any count of 0 or less disables the button and turns the pill red.
                if (msg.amount > 0)
                    interactable = true;
                else
                    interactable = false;
                pill.color = !interactable ? red : green;

                // Finishing running tweens first keeps a new punch from stacking on a scale left
                // mid-animation.
                rect.DOComplete();

                var scaleMag = new Vector3(.1f / canvasScaler.scaleFactor, .1f / canvasScaler.scaleFactor, 0f);
                // An equal or larger count gets the longer, more vibrating punch; only a drop gets
                // the short one.
                if (lastAmount > msg.amount)
                    rect.DOPunchScale(scaleMag, 0.2f, 1, 0.3f); //Smaller amount -> decrease
                else
                    rect.DOPunchScale(scaleMag, 0.4f, 10, 1f); //Larger amount -> increase 

                lastAmount = msg.amount;
            }
        }

        private void OnNotEnoughCurrency(NNotEnoughCurrency msg)
        {
            if (UIPanelEditor.inEditor) return;

            var type = msg.entityType;
            // Needs an exact type match, unlike the size comparison used for currency updates.
            if (type != size) return;

            //Shake it a little...
            rect.DOPunchPosition(new Vector3(-15f / canvasScaler.scaleFactor, 0, 0), 0.4f, 20, 0.5f);
        }

        private void Selected(CSetEntityBuildSize msg)
        {
            var selected = msg.size == size;
            // The offset is divided by the scale factor to keep a fixed screen distance: with
            // scale factor 2, the 30 becomes 15 canvas units, still 30 pixels.
            var target = selected ? Vector2.zero : new Vector2(30f / canvasScaler.scaleFactor, 0);
            rect.DOComplete();
            rect.DOAnchorPos(target, .2f);
        }

        protected override bool interactable
        {
            get { return button.interactable; }
            set { button.interactable = value; }
        }

        public RectTransform rect
        {
            get
            {
                if (_rect == null) _rect = this.GetComponent<RectTransform>();
                return _rect;
            }
        }

        public CanvasScaler canvasScaler
        {
            get
            {
                // Both lookups run once and are cached; the scaler is found by searching up the
                // hierarchy.
                if (_canvasScaler == null) _canvasScaler = this.GetComponentInParent<CanvasScaler>();
                return _canvasScaler;
            }
        }
    }
}
