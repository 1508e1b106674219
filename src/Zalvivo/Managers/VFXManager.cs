/*
 * Turns the camera image effects on or off each time a UI panel is entered, based on the panel
 * type and the device's capability level. The constructor fetches the effect components from the
 * main camera and the device info, then subscribes to panel-entry messages, which drive EnableVFX.
 */
using Zalvivo.UI;
using SollaVik;

namespace Zalvivo.Managers
{
    public class VFXManager 
    {
        #region Fields
        UnityStandardAssets.ImageEffects.Antialiasing antialias;

        UnityStandardAssets.ImageEffects.ColorCorrectionCurves colorCorr;

        UnityStandardAssets.ImageEffects.BloomOptimized bloom;

        DeviceInfo deviceInfo;
        #endregion


        #region Methods
        public VFXManager()
        {
            antialias = UnityEngine.Camera.main.GetComponent<UnityStandardAssets.ImageEffects.Antialiasing>();

            colorCorr = UnityEngine.Camera.main.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();

            bloom = UnityEngine.Camera.main.GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>();

            deviceInfo = DeviceTable.Instance.GetInfo();

            Messenger.AddListener<NEnterPanel>(OnEnterPanel);
        }


        #region Events
        void OnEnterPanel(NEnterPanel msg)
        {
            // Effects go off on tutorial, menu, pause-menu and game-over panels, and on for any
            // other panel.
            bool enable = msg.type != UIPanelType.TUTORIAL &&
                          msg.type != UIPanelType.MENU &&
                          msg.type != UIPanelType.MENU_PAUSE &&
                          msg.type != UIPanelType.GAME_OVER;

            EnableVFX(enable);
        }
        #endregion


        void EnableVFX(bool enable)
        {
            // Level 1 gives color correction only, level 2 or above adds bloom and antialiasing,
            // and level 0 or below keeps all off.
            colorCorr.enabled = enable && deviceInfo.level > 0;
            bloom.enabled = enable && deviceInfo.level > 1;
            antialias.enabled = enable && deviceInfo.level > 1;
        }
        #endregion
    }
}
