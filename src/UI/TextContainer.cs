/*
 * An asset created from the Dorvarel menu that pairs a narration text with its audio clip. It is
 * used for narration display and for decision button labels.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.UI
{
    [CreateAssetMenu(fileName = "newTextContainer", menuName = "Dorvarel/TextContainer")]
    public class TextContainer : ScriptableObject
    {
        [SerializeField]
        private string _text;

        [SerializeField]
        private AudioClip _audio;

        public string Text => _text;
        public AudioClip Audio => _audio;

        private void OnValidate()
        {
            // Empty text becomes the placeholder. Because the placeholder also matches here, the
            // warning keeps appearing until real text is entered.
            if(_text.Length == 0 || _text.Equals("MISSING TEXT"))
            {
                Debug.LogWarning($"TextContainer {name} is missing text for it's text field.");
                _text = "MISSING TEXT";
            }

            if(_audio == null)
            {
                Debug.LogWarning($"TextContainer {name} is missing an audio clip.");
            }
        }
    }
}
