/*
 * Stands in for Unity's rendering side (Camera, LineRenderer, Sprite, Material, Gizmos) and the
 * Cinemachine package, not Unity's code. Nothing is rendered: these hold their values; the camera
 * casts orthographic rays for the plain physics.
 */
using System;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        public int renderQueue = 2000;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera of the loaded scenes.</summary>
        public static Camera main => World.Live().OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled);

        /// <summary>Orthographic, one unit a pixel: the point is offset along the camera's right and up, the ray goes along its forward.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(transform.position + transform.right * position.x + transform.up * position.y, transform.forward);
        }
    }

    public class LineRenderer : Component
    {
        [SerializeField] private Vector3[] _positions = { Vector3.zero, Vector3.forward };
        public Vector2 textureScale = Vector2.one;

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length)
            {
                Debug.LogError($"LineRenderer.SetPosition index out of bounds: {index}");
                return;
            }
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= _positions.Length)
            {
                Debug.LogError($"LineRenderer.GetPosition index out of bounds: {index}");
                return Vector3.zero;
            }
            return _positions[index];
        }

        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
        }
    }
}

namespace Cinemachine
{
    public class CinemachineVirtualCamera : UnityEngine.MonoBehaviour
    {
        public int Priority = 10;
    }
}
