using UnityEngine;
using UnityEngine.EventSystems;

namespace Zalvivo.UI
{
    /// <summary>
    /// The pause panel's Start button: plays the loaded level.
    /// </summary>
    [AddComponentMenu("Zalvivo/UI/Buttons/Play Level")]
    public class PlayLevelBtn : UIButton
    {
        protected override SollaVik.Message CreateMessage(PointerEventData pointerData)
        {
            return new CPlayLevel();
        }
    }
}
