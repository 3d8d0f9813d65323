/*
 * Stands in for Unity's UI packages (UnityEngine.Events, UnityEngine.UI, TMPro), not Unity's code.
 * Nothing is drawn: the components hold their values, a click is onClick.Invoke(), and the grid
 * layout places its active children each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            foreach (var listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new();
        public bool interactable = true;
    }

    public class Slider : MonoBehaviour
    {
        public float value;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public enum Corner
        {
            UpperLeft,
            UpperRight,
            LowerLeft,
            LowerRight
        }

        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        public Vector2 cellSize = new(100, 100);
        public Vector2 spacing;
        public Corner startCorner;
        public Axis startAxis;
        public Constraint constraint;
        public int constraintCount = 2;

        /// <summary>
        /// Places the active children row by row from the upper left: x grows to the right, y
        /// downward (negative), one cell plus spacing per step.
        /// </summary>
        internal override void EngineFrame()
        {
            var cells = transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
            int columns = constraint == Constraint.FixedColumnCount ? constraintCount
                : constraint == Constraint.FixedRowCount ? (cells.Count + constraintCount - 1) / Math.Max(1, constraintCount)
                : cells.Count;
            columns = Math.Max(1, columns);
            for (int i = 0; i < cells.Count; i++)
            {
                cells[i].localPosition = new Vector3(i % columns * (cellSize.x + spacing.x), -(i / columns) * (cellSize.y + spacing.y), 0);
            }
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
        private Material _fontMaterial;

        /// <summary>The text's own instance of its font material, made on first use.</summary>
        public Material fontMaterial
        {
            get => _fontMaterial ??= new Material();
            set => _fontMaterial = value;
        }
    }
}
