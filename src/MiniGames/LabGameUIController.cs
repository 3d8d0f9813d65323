/*
 * Switches the mini-game's UI between its states by toggling GameObjects and button
 * interactability. It holds no state of its own; LabGameController and LabLevelController call it.
 * Two object groups mirror each other, one shown outside the game and one during it. Input buttons
 * and the animating message take turns, as do the tutorial and the game area.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYNEDOR.Dorvarel.MiniGames
{
    public class LabGameUIController : MonoBehaviour
    {
        [Header("General UI")]
        [SerializeField]
        private GameObject[] _disabledDuringGameObjects;

        [SerializeField]
        private GameObject[] _enabledDuringGameObjects;


        [Header("Tutorial related")]
        [SerializeField]
        private GameObject _tutorialViewParent;

        [SerializeField]
        private GameObject _gameAreaObjectsParent;


        [Header("Game UI")]
        [SerializeField]
        private GameObject _inputButtonsParent;

        [SerializeField]
        private GameObject _animatingMessageParent;

        [SerializeField]
        private GameObject _levelEndMessageObject;

        [SerializeField]
        private Button _startMovementButton;

        [SerializeField]
        private Button _removeLastInputButton;

        [SerializeField]
        private Button _clearPathButton;


        private void Awake()
        {
            // Every scene load begins in the general state, with the game-only objects hidden
            // until SetupGameUI runs.
            SetupGeneralUI();
        }


        /// <summary>
        /// Exact inverse of SetupGameUI's counterpart, SetupGeneralUI.
        /// </summary>
        public void SetupGameUI()
        {
            foreach (var element in _disabledDuringGameObjects)
            {
                element.SetActive(false);
            }
            foreach (var element in _enabledDuringGameObjects)
            {
                element.SetActive(true);
            }
        }

        public void SetupGeneralUI()
        {
            foreach (var element in _disabledDuringGameObjects)
            {
                element.SetActive(true);
            }
            foreach (var element in _enabledDuringGameObjects)
            {
                element.SetActive(false);
            }
        }


        /// <summary>
        /// Planning state: the direction buttons show and the animating message hides;
        /// ActivateAnimationView does the reverse.
        /// </summary>
        public void ActivateInputs()
        {
            _inputButtonsParent.SetActive(true);
            _animatingMessageParent.SetActive(false);
        }

        /// <summary>
        /// LabLevelController enables this only while the planned path ends on the goal cell.
        /// </summary>
        public void ActivateStartButton()
        {
            _startMovementButton.interactable = true;
        }

        public void DeactivateStartButton()
        {
            _startMovementButton.interactable = false;
        }

        /// <summary>
        /// Enabled while the planned path has at least one segment.
        /// </summary>
        public void ActivateRemoveLastInputButton()
        {
            _removeLastInputButton.interactable = true;
        }

        public void DeactivateRemoveLastInputButton()
        {
            _removeLastInputButton.interactable = false;
        }

        public void ActivateClearPathButton()
        {
            _clearPathButton.interactable = true;
        }

        public void DeactivateClearPathButton()
        {
            _clearPathButton.interactable = false;
        }

        public void ActivateAnimationView()
        {
            _inputButtonsParent.SetActive(false);
            _animatingMessageParent.SetActive(true);
        }

        public void ActivateLevelEndMessage()
        {
            _levelEndMessageObject.SetActive(true);
        }

        public void DeactivateLevelEndMessage()
        {
            _levelEndMessageObject.SetActive(false);
        }


        /// <summary>
        /// The tutorial and the game area are never shown together; HideTutorial swaps them back.
        /// </summary>
        public void DisplayTutorial()
        {
            _tutorialViewParent.SetActive(true);
            _gameAreaObjectsParent.SetActive(false);
        }

        public void HideTutorial()
        {
            _tutorialViewParent.SetActive(false);
            _gameAreaObjectsParent.SetActive(true);
        }
    }
}
