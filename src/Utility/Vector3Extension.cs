/*
 * Extension methods on Vector3 that return new vectors: With replaces chosen components, Add
 * offsets them, and Distance wraps Vector3.Distance.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.Utility
{
    public static class Vector3Extension
    {
        /// <summary>
        /// A null argument keeps that component, so (1,2,3).With(y: 5) gives (1,5,3).
        /// </summary>
        public static Vector3 With(this Vector3 vector, float? x = default, float? y = default, float? z = default)
        {
            return new Vector3
                                        (
                                            x ?? vector.x,
                                            y ?? vector.y,
                                            z ?? vector.z
                                        );
        }

        public static Vector3 Add(this Vector3 vector, float x = 0f, float y = 0f, float z = 0f)
        {
            return new Vector3
                                        (
                                            vector.x + x,
                                            vector.y + y,
                                            vector.z + z
                                        );
        }

        public static float Distance(this Vector3 vector, Vector3 other)
        {
            return Vector3.Distance(vector, other);
        }
    }
}
