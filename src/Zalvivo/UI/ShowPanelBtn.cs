/*
 * A UIButton whose click message is a CShowPanel that asks for the panel type set in switchToPanel
 * and carries the pointer data.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Zalvivo.UI
{
    [AddComponentMenu("Zalvivo/UI/Buttons/Show Panel")]
    public class ShowPanelBtn : UIButton
    {
        public UIPanelType switchToPanel;

        protected override SollaVik.Message CreateMessage(PointerEventData pointerData)
        {
            return new CShowPanel(pointerData, switchToPanel);
        }
    }
}
