/*
 * Stands in for Unity's physics, not Unity's code, and plain: nothing is simulated. A Rigidbody
 * holds its velocity and constraints; triggers come from the host (SendMessage); a raycast meets
 * the unit boxes of colliders, scaled by their transforms, on the masked layers.
 */
using System;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    /// <summary>
    /// Collider holds no enabled flag, shape or trigger setting here, so every collider takes part
    /// in raycasts; Unity skips disabled colliders.
    /// </summary>
    public class Collider : Component
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public RigidbodyConstraints constraints;

        public void Move(Vector3 position, Quaternion rotation)
        {
            transform.SetPositionAndRotation(position, rotation);
        }

        /// <summary>
        /// The velocity changes at once and even on frozen axes, since the constraints are not
        /// consulted; Unity applies the force in the next physics step, under the body's
        /// constraints.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            velocity += mode switch
            {
                ForceMode.VelocityChange => force,
                ForceMode.Impulse => force / mass,
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                _ => force * Time.fixedDeltaTime / mass,
            };
        }

        /// <summary>Nothing is simulated, so there is nothing to put to sleep or wake.</summary>
        public void Sleep()
        {
        }

        public void WakeUp()
        {
        }
    }

    public static class Physics
    {
        public static float sleepThreshold { get; set; } = 0.005f;

        /// <summary>
        /// Each collider is taken as an axis-aligned box, its transform's lossy scale in size,
        /// centred on its position, whatever its shape or rotation, and a ray that starts inside
        /// one hits it at distance 0; Unity tests the collider's real shape and does not report
        /// colliders that the ray starts inside.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float nearest = float.PositiveInfinity;
            foreach (var collider in World.Live().OfType<Collider>())
            {
                GameObject go = collider.gameObject;
                if (!go.InScene || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                if (HitBox(ray, collider.transform.position, collider.transform.lossyScale, out float distance) && distance <= maxDistance && distance < nearest)
                {
                    nearest = distance;
                    hitInfo = new RaycastHit { point = ray.GetPoint(distance), distance = distance, collider = collider };
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Slab test against an axis-aligned box; the distance is where the ray enters it (0 from inside).</summary>
        private static bool HitBox(Ray ray, Vector3 center, Vector3 size, out float distance)
        {
            float enter = 0f;
            float exit = float.PositiveInfinity;
            float[] origin = { ray.origin.x - center.x, ray.origin.y - center.y, ray.origin.z - center.z };
            float[] direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] half = { Math.Abs(size.x) / 2, Math.Abs(size.y) / 2, Math.Abs(size.z) / 2 };
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(direction[axis]) < 1e-8f)
                {
                    if (Math.Abs(origin[axis]) > half[axis])
                    {
                        distance = 0;
                        return false;
                    }
                    continue;
                }
                float a = (-half[axis] - origin[axis]) / direction[axis];
                float b = (half[axis] - origin[axis]) / direction[axis];
                enter = Math.Max(enter, Math.Min(a, b));
                exit = Math.Min(exit, Math.Max(a, b));
            }
            distance = enter;
            return enter <= exit;
        }
    }
}
