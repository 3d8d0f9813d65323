/*
 * Runs the mini-game as a fixed sequence of levels. StartLabMiniGame switches to the game UI,
 * starts level 0 and shows the tutorial two frames later. Each OnLevelCompleted from
 * LabLevelController moves the index on and starts the next level; after the last level the
 * general UI returns and OnAllLevelsCompleted fires. Subscribing only between OnEnable and
 * OnDisable means a disabled controller ignores level completions.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.Events;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [RequireComponent(typeof(LabLevelController))]
    [RequireComponent(typeof(LabGameUIController))]
    public class LabGameController : MonoBehaviour
    {
        [SerializeField]
        private LabLevelModel[] _levels;

        [SerializeField]
        private UnityEvent OnAllLevelsCompleted;


        private LabLevelController _levelController;
        private LabGameUIController _gameUIController;

        private int _currentLevelIdx;


        private void Awake()
        {
            _levelController = GetComponent<LabLevelController>();
            _gameUIController = GetComponent<LabGameUIController>();
        }

        private void OnEnable()
        {
            _levelController.OnLevelCompleted += LabLevelController_OnLevelCompleted;
        }

        private void OnDisable()
        {
            _levelController.OnLevelCompleted -= LabLevelController_OnLevelCompleted;
        }

        private void LabLevelController_OnLevelCompleted()
        {
            _currentLevelIdx++;
            // Example with 3 levels: finishing index 2 makes the index 3, which is not below 3, so
            // the game ends.
            if (_currentLevelIdx < _levels.Length)
            {
                _levelController.StartLevel(_levels[_currentLevelIdx]);
            }
            else
            {
                _gameUIController.SetupGeneralUI();
                OnAllLevelsCompleted?.Invoke();
            }
        }

        public void StartLabMiniGame()
        {
            _currentLevelIdx = 0;
            _gameUIController.SetupGameUI();
            // Throws if _levels is empty.
            _levelController.StartLevel(_levels[_currentLevelIdx]);

            StartCoroutine(WaitForFirstLevelSetup());
        }

        /// <summary>
        /// The tutorial, which hides the game area, is shown only after two frames have passed
        /// since the first level was started.
        /// </summary>
        private IEnumerator WaitForFirstLevelSetup()
        {
            yield return null;

            yield return null;

            _gameUIController.DisplayTutorial();
        }
    }
}
