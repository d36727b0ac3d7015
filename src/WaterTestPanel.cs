using UnityEngine;

namespace Tordavan
{
    /// <summary>
    /// Shows the figures of the last splash force a SplineWater computed. The water writes them
    /// when it is handed this panel through SetTestPanel; they are diagnostics only.
    /// </summary>
    public class WaterTestPanel : MonoBehaviour
    {
        /// <summary>
        /// Speed times mass of the body, divided by 20.
        /// </summary>
        public float lastForceRaw;
        public float lastForceAfterMultiplier;
        /// <summary>
        /// True when the force stayed under the water's threshold and made no splash.
        /// </summary>
        public bool lastForceIgnored;
        /// <summary>
        /// -1 when the force was ignored.
        /// </summary>
        public float lastForceAfterClamp;
        public bool lastForceClamped;
    }
}
