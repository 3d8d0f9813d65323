/*
 * Switches the machine screen between four panels: sleep, patient selection, active game and post
 * game. Only one of them is shown at a time, by toggling their root objects. It also writes the
 * still-missing pill counts as "x" followed by a number. A separate wrong-pill panel is overlaid
 * by a coroutine for a fixed duration and leaves the other panels untouched, so it can appear on
 * top of the active game screen.
 */
using TMPro;
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    public class MediMasterUIController : MonoBehaviour
    {
        [Header("Sleep Screen")]
        [SerializeField] private GameObject _sleepScreenParent;

        [Header("Patien Selection Screen")]
        [SerializeField] private GameObject _patientSelectionScreenParent;

        [Header("Active Game Screen")]
        [SerializeField] private GameObject _activeGameScreenParent;
        [SerializeField] private TextMeshProUGUI _requiredSmallPillsText;
        [SerializeField] private TextMeshProUGUI _requiredMediumPillsText;
        [SerializeField] private TextMeshProUGUI _requiredLargePillsText;

        [Header("Wrong Pill Collected Settings")]
        [SerializeField] private GameObject _wrongPillCollectedScreenParent;

        [SerializeField, Range(0.1f, 5.0f)]
        private float _wrongPillDisplayDuration = 1.5f;

        [Header("Post Game Screen")]
        [SerializeField] private GameObject _postGameScreenParent;

        /// <summary>
        /// The wrong-pill overlay starts hidden, so it only ever appears through the timed
        /// coroutine.
        /// </summary>
        private void Awake()
        {
            _wrongPillCollectedScreenParent.SetActive(false);
        }

        /// <summary>
        /// Each Display method activates exactly one of the four main panels and deactivates the
        /// other three, so any call fully replaces the previous screen.
        /// </summary>
        public void DisplayStandbyScreen(bool init = false)
        {
            _sleepScreenParent.SetActive(true);
            _patientSelectionScreenParent.SetActive(false);
            _activeGameScreenParent.SetActive(false);
            _postGameScreenParent.SetActive(false);
        }

        public void DisplayPatientSelection()
        {
            _sleepScreenParent.SetActive(false);
            _patientSelectionScreenParent.SetActive(true);
            _activeGameScreenParent.SetActive(false);
            _postGameScreenParent.SetActive(false);
        }

        public void DisplayMedicineCollectionScreen(int requiredSmallPills, int requiredMediumPills, int requiredLargePills)
        {
            _sleepScreenParent.SetActive(false);
            _patientSelectionScreenParent.SetActive(false);
            _activeGameScreenParent.SetActive(true);
            _postGameScreenParent.SetActive(false);

            UpdateRequiredPillsText(requiredSmallPills, requiredMediumPills, requiredLargePills);
        }

        /// <summary>
        /// Refreshes only the counters and leaves the visible panel as it is. Callers pass the
        /// missing amounts, so 3 required and 1 collected shows x2.
        /// </summary>
        public void UpdateRequiredPills(int requiredSmallPills, int requiredMediumPills, int requiredLargePills)
        {
            UpdateRequiredPillsText(requiredSmallPills, requiredMediumPills, requiredLargePills);
        }

        public void DisplayCollectionCompletedScreen()
        {
            _sleepScreenParent.SetActive(false);
            _patientSelectionScreenParent.SetActive(false);
            _activeGameScreenParent.SetActive(false);
            _postGameScreenParent.SetActive(true);
        }

        /// <summary>
        /// Every call starts its own coroutine. If a second call comes while one is running, the
        /// first coroutine still hides the overlay after its own duration, so the overlay can
        /// disappear before the second call's full duration has passed.
        /// </summary>
        public void DisplayWrongPillCollectedScreen()
        {
            StartCoroutine(WrongPillScreenDisplay());
        }

        private System.Collections.IEnumerator WrongPillScreenDisplay()
        {
            _wrongPillCollectedScreenParent.SetActive(true);
            yield return new WaitForSeconds(_wrongPillDisplayDuration);
            _wrongPillCollectedScreenParent.SetActive(false);
        }

        private void UpdateRequiredPillsText(int requiredSmallPills, int requiredMediumPills, int requiredLargePills)
        {
            _requiredSmallPillsText.text = $"x{requiredSmallPills}";
            _requiredMediumPillsText.text = $"x{requiredMediumPills}";
            _requiredLargePillsText.text = $"x{requiredLargePills}";
        }
    }
}
