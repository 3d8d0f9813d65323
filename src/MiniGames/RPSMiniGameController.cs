/*
 * Runs a rock-paper-scissors match as a small state machine driven by callbacks. StartRPS resets
 * the scores and waits for input. PlayerSelectsAnswer picks the enemy's answer, either scripted by
 * _intendedResults or random, and starts both animations. Once both RPSAnimationControllers report
 * completion, HandleAnswers scores the round and raises events that the audio controller turns
 * into queued lines. When that audio finishes, the next round is offered; after a side reaches
 * _requiredRoundsToWin, the score canvas is hidden and OnGameCompleted fires instead.
 */
using System;
using SYNEDOR.Dorvarel.UI;
using UnityEngine;
using UnityEngine.Events;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [RequireComponent(typeof(RPSCanvasController))]
    [RequireComponent(typeof(RPSAudioController))]
    public class RPSMiniGameController : MonoBehaviour
    {
        [Header("Options")]
        [SerializeField, Range(1, 10)] private int _requiredRoundsToWin = 3;

        [Header("RPS Animation Controller")]
        [SerializeField] private RPSAnimationController _playerAnimationController;
        [SerializeField] private RPSAnimationController _enemyAnimationController;

        /// <summary>
        /// Holds a scripted outcome per round, indexed by the number of rounds already played,
        /// draws included. Rounds past the end of the array are random.
        /// </summary>
        [SerializeField] private RPSResult[] _intendedResults;

        [Header("Events")]
        [SerializeField] private UnityEvent OnGameCompleted;

        /// <summary>
        /// Starts as Inactive, the enum's first value, so animation and audio callbacks are ignored
        /// until StartRPS runs.
        /// </summary>
        private RPSGameState _state;

        private int _playerWins;
        private int _enemyWins;

        private int _currentRound;
        /// <summary>
        /// Counts completion callbacks from both animation controllers, which share one handler. It
        /// is reset to 0 on every answer.
        /// </summary>
        private int _animationsCompleted;

        private RPSAnswer _lastPlayerAnswer;
        private RPSAnswer _lastEnemyAnswer;

        private RPSCanvasController _canvasController;
        private RPSAudioController _audioController;

        public int PlayerWins => _playerWins;
        public int EnemyWins => _enemyWins;

        public event Action OnScoreChanged;
        public event Action OnPlayerRoundWin;
        public event Action OnEnemyRoundWin;
        public event Action OnRoundDraw;
        public event Action<bool> OnGameWon;

        private void Awake()
        {
            _canvasController = GetComponent<RPSCanvasController>();
            _audioController = GetComponent<RPSAudioController>();
        }

        private void OnEnable()
        {
            _playerAnimationController.OnAnimationCompleted += RPSAnimationController_OnAnimationCompleted;
            _enemyAnimationController.OnAnimationCompleted += RPSAnimationController_OnAnimationCompleted;
            _audioController.OnPlayingAudioCompleted += RPSAudioController_OnPlayingAudioCompleted;
        }

        private void OnDisable()
        {
            _playerAnimationController.OnAnimationCompleted -= RPSAnimationController_OnAnimationCompleted;
            _enemyAnimationController.OnAnimationCompleted -= RPSAnimationController_OnAnimationCompleted;
            _audioController.OnPlayingAudioCompleted -= RPSAudioController_OnPlayingAudioCompleted;
        }

        public void StartRPS()
        {
            _playerWins = 0;
            _enemyWins = 0;
            _currentRound = 0;

            _canvasController.DisplayScoreCanvas();
            _canvasController.DisplayRPSSelectionCanvas();

            _state = RPSGameState.AwaitInput;
        }

        public void PlayerSelectsAnswer(RPSAnswer answer)
        {
            _canvasController.HideRPSSelectionCanvas();
            _lastPlayerAnswer = answer;
            // _currentRound has not been incremented yet, so the enemy's answer uses the scripted
            // result for the round now being played.
            _lastEnemyAnswer = ComputeEnemeyAnswer(answer);

            _animationsCompleted = 0;
            _playerAnimationController.AnimateRPS(answer);
            _enemyAnimationController.AnimateRPS(_lastEnemyAnswer);

            _state = RPSGameState.AwaitAnimation;
        }

        private void RPSAnimationController_OnAnimationCompleted()
        {
            if (_state != RPSGameState.AwaitAnimation)
                return;

            _animationsCompleted++;
            // A count of two means both the player's and the enemy's animations have finished. The
            // state changes before HandleAnswers runs, so any further animation callbacks are
            // ignored.
            if (_animationsCompleted == 2)
            {
                _state = RPSGameState.AwaitAudio;
                HandleAnswers();
            }
        }

        private void RPSAudioController_OnPlayingAudioCompleted()
        {
            // HandleAnswers sets GameEnd right after raising OnGameWon. The audio it starts
            // finishes only after a WaitForSeconds, so the state is already GameEnd by the time
            // this handler runs.
            if (_state == RPSGameState.GameEnd)
            {
                EndRPS();
            }
            else if (_state == RPSGameState.AwaitAudio)
            {
                _playerAnimationController.ResetRPSAnimation();
                _enemyAnimationController.ResetRPSAnimation();
                _canvasController.DisplayRPSSelectionCanvas();
                _state = RPSGameState.AwaitInput;
            }
        }

        private void HandleAnswers()
        {
            _currentRound++;
            
            if (_lastPlayerAnswer.Draws(_lastEnemyAnswer))
            {
                OnRoundDraw?.Invoke();
            }
            else if (_lastPlayerAnswer.Beats(_lastEnemyAnswer))
            {
                _playerWins++;
                OnScoreChanged?.Invoke();

                // An equality check is enough because scores rise by one at a time and are reset
                // in StartRPS. The winning round raises OnGameWon instead of a round event.
                if (_playerWins == _requiredRoundsToWin)
                {
                    OnGameWon?.Invoke(true);
                    _state = RPSGameState.GameEnd;
                }
                else
                {
                    OnPlayerRoundWin?.Invoke();
                }
            }
            else
            {
                _enemyWins++;
                OnScoreChanged?.Invoke();

                if (_enemyWins == _requiredRoundsToWin)
                {
                    OnGameWon?.Invoke(false);
                    _state = RPSGameState.GameEnd;
                }
                else
                {
                    OnEnemyRoundWin?.Invoke();
                }
            }
        }

        private void EndRPS()
        {
            _canvasController.HideScoreCanvas();
            OnGameCompleted?.Invoke();
        }

        private RPSAnswer ComputeEnemeyAnswer(RPSAnswer playerAnswer)
        {
            // A random answer is used when no script is set, when the script has fewer entries
            // than the rounds played, or when this round's entry is Random.
            if (_intendedResults == null || _currentRound >= _intendedResults.Length || _intendedResults[_currentRound] == RPSResult.Random)
            {
                int answer = UnityEngine.Random.Range(0, 3);
                return answer switch
                {
                    0 => RPSAnswer.Rock,
                    1 => RPSAnswer.Paper,
                    _ => RPSAnswer.Scissors,
                };
            }
            else
            {
                // FollowUp falls to the default arm and depends on the score. With the player
                // ahead, for example 2 to 1, GetWinner is used; with the enemy ahead or the score
                // level, GetLooser is used.
                return _intendedResults[_currentRound] switch
                {
                    RPSResult.Draw => playerAnswer,
                    RPSResult.PlayerWin => playerAnswer.GetLooser(),
                    RPSResult.PlayerLoose => playerAnswer.GetWinner(),
                    _ => _playerWins > _enemyWins ? playerAnswer.GetWinner() : playerAnswer.GetLooser(),
                };
            }
        }

        private enum RPSGameState
        {
            Inactive,
            AwaitInput,
            AwaitAnimation,
            AwaitAudio,
            GameEnd
        }

        [Serializable]
        private enum RPSResult
        {
            Random,
            PlayerWin, 
            PlayerLoose, 
            Draw,
            FollowUp
        }
    }
}
