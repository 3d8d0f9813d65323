/*
 * Raises this TextMeshPro text's font material to render queue 4000, Unity's overlay queue, so the
 * text draws after anything in lower queues.
 */
using TMPro;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Debuggig
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TMPShaderManipulation : MonoBehaviour
    {
        TextMeshProUGUI _textComponent;
        Material _material;

        private void Awake()
        {
            _textComponent = GetComponent<TextMeshProUGUI>();
            _material = _textComponent.fontMaterial;
        }

        void Start()
        {
            // Change render queue to ensure it renders on top
            _material.renderQueue = 4000;
        }
    }
}
