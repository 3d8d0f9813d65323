/*
 * Builds one button for each quality level in Unity's QualitySettings and labels it with a German
 * name. The active level's button is kept non-interactable. Buttons are created once in Awake and
 * stored by level index. A click applies that level, re-enables the previous button and disables
 * the clicked one.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYNEDOR.Dorvarel.UI
{
    public class GrafikSettingsController : MonoBehaviour
    {
        [SerializeField]
        private GameObject _grafikSettingsButtonPrefab;

        [Header("UI")]
        [SerializeField]
        private GameObject _grafikSettingsButtonsParent;

        private Dictionary<int, Button> _grafikSettingsButtons;
        private Button _activeQualityButton;

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            _grafikSettingsButtons = new Dictionary<int, Button>();

            for (int i = 0; i < QualitySettings.names.Length; i++)
            {
                var button = Instantiate(_grafikSettingsButtonPrefab, _grafikSettingsButtonsParent.transform);
                var buttonComponent = button.GetComponent<Button>();

                // Copies the loop index so that each listener captures its own level and not the
                // shared loop variable.
                int idx = i;
                buttonComponent.onClick.AddListener(() => SetGrafikQualityTo(idx));

                if (i == QualitySettings.GetQualityLevel())
                {
                    buttonComponent.interactable = false;
                    _activeQualityButton = buttonComponent;
                }

                button.GetComponentInChildren<TextMeshProUGUI>().text = GetGermanNameForQuality(QualitySettings.names[i]);

                _grafikSettingsButtons.Add(i, buttonComponent);
            }
        }

        private void SetGrafikQualityTo(int qualityIdx)
        {
            // The previous button is made clickable again before the new level is applied. The
            // active button cannot be clicked, so a click always comes from a different level.
            _activeQualityButton.interactable = true;
            QualitySettings.SetQualityLevel(qualityIdx);

            _activeQualityButton = _grafikSettingsButtons[qualityIdx];
            _activeQualityButton.interactable = false;
        }

        private string GetGermanNameForQuality(string qualityName)
        {
            // A level name not in this list gets the fallback label.
            return qualityName switch
            {
                "Very Low" => "Sehr niedrig",
                "Low" => "Niedrig",
                "Medium" => "Mittel",
                "High" => "Hoch",
                "Very High" => "Sehr hoch",
                "Ultra" => "Ultra",
                _ => "Unbekannt"
            };
        }
    }
}
