/*
 * Shows and hides the score canvas and the answer-selection canvas for the sibling
 * RPSMiniGameController. It forwards the player's Rock, Paper or Scissors pick to that controller
 * and rewrites both score labels whenever the controller raises OnScoreChanged.
 */
using TMPro;
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [RequireComponent(typeof(RPSMiniGameController))]
    public class RPSCanvasController : MonoBehaviour
    {
        [SerializeField] private GameObject _scoreDisplayCanvas;
        [SerializeField] private GameObject _rpsSelectionCanvas;

        [Header("Score Canvas Elements")]
        [SerializeField] private TextMeshProUGUI _playerScoreText;
        [SerializeField] private TextMeshProUGUI _enemyScoreText;

        private RPSMiniGameController _controller;

        private void Awake()
        {
            _controller = GetComponent<RPSMiniGameController>();
            // The score canvas starts hidden and stays hidden until StartRPS calls
            // DisplayScoreCanvas.
            _scoreDisplayCanvas.SetActive(false);
        }

        private void OnEnable()
        {
            _controller.OnScoreChanged += RPSMiniGameController_OnScoreChanged;
        }

        private void OnDisable()
        {
            _controller.OnScoreChanged -= RPSMiniGameController_OnScoreChanged;
        }

        public void DisplayScoreCanvas()
        {
            _scoreDisplayCanvas.SetActive(true);
            // StartRPS zeroes the scores without raising OnScoreChanged, so the labels are
            // refreshed here; otherwise the previous game's score would show.
            RPSMiniGameController_OnScoreChanged();
        }

        public void HideScoreCanvas()
        {
            _scoreDisplayCanvas.SetActive(false);
        }

        public void DisplayRPSSelectionCanvas()
        {
            _rpsSelectionCanvas.SetActive(true);
        }

        public void HideRPSSelectionCanvas()
        {
            _rpsSelectionCanvas.SetActive(false);
        }

        /// <summary>
        /// These methods take no parameters, so they can be bound to UI button click events. Each
        /// hands its fixed answer to PlayerSelectsAnswer, which also hides the selection canvas.
        /// </summary>
        public void SelectRock()
        {
            _controller.PlayerSelectsAnswer(RPSAnswer.Rock);
        }

        public void SelectPaper()
        {
            _controller.PlayerSelectsAnswer(RPSAnswer.Paper);
        }

        public void SelectScissors()
        {
            _controller.PlayerSelectsAnswer(RPSAnswer.Scissors);
        }

        private void RPSMiniGameController_OnScoreChanged()
        {
            _playerScoreText.text = $"{_controller.PlayerWins}";
            _enemyScoreText.text = $"{_controller.EnemyWins}";
        }
    }
}
