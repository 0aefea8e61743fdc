using UnityEngine;

namespace UnityEngine.UI.ProceduralImage
{
    /// <summary>
    /// The abstract modifier for the procedural image generator
    /// </summary>
    [DisallowMultipleComponent]
    public abstract class ProceduralImageModifier : MonoBehaviour
    {
        /// <summary>
        /// Calculates the radius for each control point of every shape
        /// </summary>
        public abstract Vector4 CalculateRadius(Rect imageRect);
    }
}
