/*
 * Tracks the grid frequency the player sees. Update averages the Hz of circuits that have
 * producers and publishes the result through the Hz setter, which dispatches NHzUpdated only on a
 * change. circuitMonitor comes from NSetupComplete, so Update needs setup to have completed. The
 * static helpers turn production and consumption into a frequency, classify a frequency against
 * the 49.8–50.2 band, and colour it from a gradient that the constructor builds from ColorManager
 * colours.
 */
using SollaVik;
using UnityEngine;

namespace Zalvivo.Managers
{
    public class HzMonitor
    {
        public enum HzBalanceStatus
        {
            None, Under, Balanced, Over
        }

        /// <summary>
        /// These Hz thresholds are static and writable, so changing them affects every helper and
        /// any gradient built afterwards.
        /// </summary>
        public static float perfectHz = 50;
        public static float minHz = 48;
        public static float maxHz = 52;
        public static float underProduction = 49.8f;
        public static float overProduction = 50.2f;

        /// <summary>
        /// Each constructed monitor replaces the gradient, and GetHzColor needs one to have been
        /// built.
        /// </summary>
        public static Gradient hzGradient { get; private set; }

        public HzMonitor()
        {
            hertz = perfectHz;
            // One message object is reused for every dispatch.
            hzUpdated = new NHzUpdated();

            hzGradient = new Gradient();
            GradientColorKey[] colorKeys = new GradientColorKey[6];
            colorKeys[0].color = MonoSingleton<Zalvivo.UI.ColorManager>.instance.hzMaxUnder;
            // Gradient time runs from 0 to 1, so each Hz value is divided by 100 and 48 Hz sits at
            // 0.48. Keys 1 and 2, and keys 3 and 4, share a time, which gives hard steps into and
            // out of green at 49.8 and 50.2.
            colorKeys[0].time = HzMonitor.minHz / 100f;
            colorKeys[1].color = MonoSingleton<Zalvivo.UI.ColorManager>.instance.hzMinUnder;
            colorKeys[1].time = HzMonitor.underProduction / 100f;
            colorKeys[2].color = MonoSingleton<Zalvivo.UI.ColorManager>.instance.green;
            colorKeys[2].time = HzMonitor.underProduction / 100f;
            colorKeys[3].color = MonoSingleton<Zalvivo.UI.ColorManager>.instance.green;
            colorKeys[3].time = HzMonitor.overProduction / 100f;
            colorKeys[4].color = MonoSingleton<Zalvivo.UI.ColorManager>.instance.hzMinOver;
            colorKeys[4].time = HzMonitor.overProduction / 100f;
            colorKeys[5].color = MonoSingleton<Zalvivo.UI.ColorManager>.instance.hzMaxOver;
            colorKeys[5].time = HzMonitor.maxHz / 100f;

            GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2];
            alphaKeys[0].alpha = 1f;
            alphaKeys[0].time = 0f;
            alphaKeys[1].alpha = 1f;
            alphaKeys[1].time = 1f;
            hzGradient.SetKeys(colorKeys, alphaKeys);

            Messenger.AddListener<NSetupComplete>(OnSetupComplete);
        }

        private void OnSetupComplete(NSetupComplete msg)
        {
            circuitMonitor = msg.modules.simulator.CircuitMonitor;
        }

        public float Hz
        {
            get
            {
                return hertz;
            }
            private set
            {
                // An equal value dispatches nothing, so listeners hear only changes.
                if (hertz == value) return;
                hertz = value;
                hzUpdated.hz = hertz;
                Messenger.Dispatch(hzUpdated);
            }
        }
        public void Update()
        {
            float totalHz = 0;
            int numActiveCircuits = 0;

            bool noConsumers = true;
            float maxHz = 0;
            int numMaxHzCircuits = 0;
            float minHz = 0;
            int numMinHzCircuits = 0;

            for (int i = 0; i < circuitMonitor.GetCircuits().Count; i++)
            {
                CircuitData circuit = circuitMonitor.GetCircuits()[i];
                // Circuits without producers neither enter the average nor affect noConsumers.
                if (circuit.producers == 0) continue;
                if (circuit.consumers > 0) noConsumers = false;
                if (circuit.Hz > maxHz)
                {
                    maxHz += circuit.Hz;
                    numMaxHzCircuits++;
                }
                if (circuit.Hz < minHz)
                {
                    minHz += circuit.Hz;
                    numMinHzCircuits++;
                }

                totalHz += circuit.Hz;
                numActiveCircuits++;
            }

            // The reading is the mean over producing circuits, so 49.8 and 50.2 give 50.
            if (numActiveCircuits != 0) totalHz /= numActiveCircuits;

            // If no producing circuit has consumers, including when none produce at all, the
            // reading is forced to minHz, which is 48 by default.
            if (noConsumers) totalHz = HzMonitor.minHz;

            Hz = totalHz;
        }

        public static float CalculateHz(float production, float consumption)
        {
            // An empty circuit reads as nominal, no production reads as 0, and no consumption
            // reads as the top of the range (as a plant without consumers reports it).
            if (production == 0 && consumption == 0) return perfectHz;
            if (production == 0) return 0;
            if (consumption == 0) return maxHz;
            // Each unit of surplus moves the frequency 0.05 Hz: production 120 against consumption
            // 100 gives 51. Beyond a gap of 40 in either direction, the clamp holds 52 or 48.
            float val = perfectHz + 0.05f * (production - consumption);
            return Mathf.Clamp(val, HzMonitor.minHz, HzMonitor.maxHz);
        }

        public static HzBalanceStatus GetStatus(float hz)
        {
            // The value 100 maps to None ahead of the band checks.
            if (hz == 100) return HzBalanceStatus.None;
            if (hz < underProduction) return HzBalanceStatus.Under;
            if (hz > overProduction) return HzBalanceStatus.Over;
            return HzBalanceStatus.Balanced;
        }

        public static Color GetHzColor(float hz)
        {
            // The balanced band gets plain green and 100 gets black; only other values go to the
            // gradient.
            if (HzMonitor.GetStatus(hz) == HzMonitor.HzBalanceStatus.Balanced) return MonoSingleton<Zalvivo.UI.ColorManager>.instance.green;
            if (hz == 100) return MonoSingleton<Zalvivo.UI.ColorManager>.instance.black;
            // Values beyond the end keys take the end colours, so 0 Hz shows the extreme colour.
            return hzGradient.Evaluate(hz / 100);
        }

        private float hertz;
        private NHzUpdated hzUpdated;
        private CircuitMonitor circuitMonitor;
    }
}
