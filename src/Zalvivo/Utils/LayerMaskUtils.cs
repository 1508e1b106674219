/*
 * Builds and tests layer bitmasks in which bit n stands for layer n, and caches masks for the
 * Ground and Entities layers.
 */
using UnityEngine;

namespace Zalvivo.Utils {

    public class LayerMaskUtils {
        /// <summary>
        /// The layer names are looked up once, when the class is first used.
        /// </summary>
        public static LayerMask groundMask = 1 << LayerMask.NameToLayer("Ground");
        public static LayerMask entitiesMask = 1 << LayerMask.NameToLayer("Entities");

        public LayerMaskUtils() {
        }

        public static int CreateOnlyIncluding(params int[] layers) {
            return MakeMask(layers);
        }

        public static int CreateEverythingBut(params int[] layers) {
            // Inverting the mask selects every layer except those listed; layers 0 and 3 give ~9.
            return ~MakeMask(layers);
        }

        public static bool Contains(LayerMask layerMask, int layer) {
            return ((layerMask.value & (1 << layer)) != 0);
        }

        /// <summary>
        /// Listing a layer twice sets the same bit again, and an empty list gives 0.
        /// </summary>
        static int MakeMask(params int[] layers) {
            int mask = 0;
            foreach (int layer in layers) {
                mask |= (1 << layer);
            }
            return mask;
        }
    }
}
