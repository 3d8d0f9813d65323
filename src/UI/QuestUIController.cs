/*
 * Switches between the navigation canvas and the timeline sequence canvas as sequences start and
 * stop, and shows the decision buttons for the active sequence. The single instance is reached
 * through the static Instance. When OnActiveStateChanged reports that a sequence has started,
 * every decision button is hidden. The sequence then calls DisplayButton once per choice and wires
 * each click back to its own SelectDecision.
 */
using TMPro;
using SYNEDOR.Dorvarel.Quest;
using UnityEngine;
using UnityEngine.UI;

namespace SYNEDOR.Dorvarel.UI
{
    public class QuestUIController : MonoBehaviour
    {
        [Header("UI parents")]
        [SerializeField]
        private GameObject _navigationCanvas;
        [SerializeField]
        private GameObject _timelineSequenceCanvas;

        [Header("SequenceUI")]
        [SerializeField]
        private GameObject[] _decisionButtons;

        public static QuestUIController Instance;

        private bool _skipNextNavigationCanvasActivation = false;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Debug.LogWarning("Found multiple instances of QuestUIController!");
                // Destroy(this) removes only this component and leaves its GameObject in place.
                Destroy(this);
            }
        }

        private void Start()
        {
            _navigationCanvas.SetActive(true);
            _timelineSequenceCanvas.SetActive(false);
        }

        private void OnEnable()
        {
            TimelineSequenceController.OnActiveStateChanged += TimelineSequenceController_OnActiveStateChanged;
        }

        private void OnDisable()
        {
            TimelineSequenceController.OnActiveStateChanged -= TimelineSequenceController_OnActiveStateChanged;
        }

        private void TimelineSequenceController_OnActiveStateChanged(bool isActive)
        {
            // Only a deactivation uses up the skip flag. An activation in between still swaps the
            // canvases and leaves the flag set, so the next end of a sequence keeps the sequence
            // canvas showing.
            if (!isActive && _skipNextNavigationCanvasActivation)
            {
                _skipNextNavigationCanvasActivation = false;
                return;
            }

            _navigationCanvas.SetActive(!isActive);
            _timelineSequenceCanvas.SetActive(isActive);

            if (isActive)
            {
                DisableAllButtons();
            }
        }

        public void DisableAllButtons()
        {
            foreach (var button in _decisionButtons)
            {
                button.SetActive(false);
            }
        }

        public void DisplayButton(int index, TextContainer text, TimelineSequenceController activeController)
        {
            // An index past the configured buttons is logged and ignored.
            if (index >= _decisionButtons.Length)
            {
                Debug.LogWarning("Invalid index to display button.");
                return;
            }

            _decisionButtons[index].SetActive(true);
            TextMeshProUGUI tmp = _decisionButtons[index].GetComponentInChildren<TextMeshProUGUI>();
            if (tmp != null)
            {
                tmp.text = text.Text;
            }

            if (_decisionButtons[index].TryGetComponent(out Button button))
            {
                // Clears listeners left by an earlier sequence, so a click reaches only the
                // controller passed in this call.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    activeController.SelectDecision(index);
                });
            }
        }

        public void SkipNextNavigationCanvasActivation()
        {
            _skipNextNavigationCanvasActivation = true;
        } 
    }
}
