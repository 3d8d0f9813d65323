/*
 * Turns round and game results from the sibling RPSMiniGameController into spoken lines with
 * optional subtitles, played one after another. Each result handler picks a player or enemy line
 * and passes it to PlayAudio, which adds it to a shared queue. PlayAudio starts the AudioDelay
 * coroutine only when nothing is playing. The coroutine drains the queue, showing each subtitle
 * for the length of its clip and pausing between clips. When the queue is empty it clears
 * PlayingAudio and raises OnPlayingAudioCompleted, which the game controller waits for before it
 * moves on.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using SYNEDOR.Dorvarel.UI;
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [RequireComponent(typeof(RPSMiniGameController))]
    public class RPSAudioController : MonoBehaviour
    {
        [SerializeField] private AudioSource _audioSource;
        [Range(0, 10)]
        [SerializeField] private float _delayBetweenAudioClips = 1.5f;
        [SerializeField] private bool _displaySubtitles = true;

        [Header("Player Audio")]
        [SerializeField] private TextContainer _playerRoundWin;
        [SerializeField] private TextContainer _playerRoundDraw;
        [SerializeField] private TextContainer _playerRoundLoose;
        [SerializeField] private TextContainer _playerGameWin;
        [SerializeField] private TextContainer _playerGameLoose;

        [Header("Enemy Audio")]
        [SerializeField] private TextContainer _enemyRoundWin;
        [SerializeField] private TextContainer _enemyRoundDraw;
        [SerializeField] private TextContainer _enemyRoundLoose;
        [SerializeField] private TextContainer _enemyGameWin;
        [SerializeField] private TextContainer _enemyGameLoose;

        [Header("Subtitles")]
        [SerializeField] private GameObject _subtitlesCanvas;
        [SerializeField] private TextMeshProUGUI _subtitlesText;

        /// <summary>
        /// Each flag picks who speaks for one kind of round result. Each is seeded at random in
        /// Awake and flipped after every use, so the speakers alternate. Example: if
        /// _playerAudioDraw starts true, the first draw plays _playerRoundDraw, the second plays
        /// _enemyRoundDraw, and the third plays _playerRoundDraw again.
        /// </summary>
        private bool _playerAudioWin;
        private bool _playerAudioDraw;
        private bool _playerAudioLoose;
        /// <summary>
        /// True from the first enqueue until the queue is drained; it stops PlayAudio from starting
        /// a second coroutine.
        /// </summary>
        private bool _playingAudio;
        private Queue<TextContainer> _queuedAudio;

        private RPSMiniGameController _controller;

        public bool PlayingAudio => _playingAudio;
        public event System.Action OnPlayingAudioCompleted;

        private void Awake()
        {
            _controller = GetComponent<RPSMiniGameController>();
            _queuedAudio = new Queue<TextContainer>();
            _playerAudioWin = Random.Range(0, 2) == 1;
            _playerAudioDraw = Random.Range(0, 2) == 1;
            _playerAudioLoose = Random.Range(0, 2) == 1;
        }

        private void OnEnable()
        {
            _controller.OnPlayerRoundWin += RPSMiniGameController_OnPlayerRoundWin;
            _controller.OnEnemyRoundWin += RPSMiniGameController_OnEnemyRoundWin;
            _controller.OnRoundDraw += RPSMiniGameController_OnRoundDraw;
            _controller.OnGameWon += RPSMiniGameController_OnGameWon;
        }

        private void OnDisable()
        {
            _controller.OnPlayerRoundWin -= RPSMiniGameController_OnPlayerRoundWin;
            _controller.OnEnemyRoundWin -= RPSMiniGameController_OnEnemyRoundWin;
            _controller.OnRoundDraw -= RPSMiniGameController_OnRoundDraw;
            _controller.OnGameWon -= RPSMiniGameController_OnGameWon;

            // Stopping the coroutine mid-clip would leave _playingAudio stuck at true, so it is
            // cleared here. Entries still in the queue stay there and play after the next
            // PlayAudio call.
            StopAllCoroutines();
            _playingAudio = false;
        }

        private void RPSMiniGameController_OnPlayerRoundWin()
        {
            if (_playerAudioWin)
            {
                PlayAudio(_playerRoundWin);
            }
            else
            {
                PlayAudio(_enemyRoundLoose);
            }
            _playerAudioWin = !_playerAudioWin;
        }

        private void RPSMiniGameController_OnEnemyRoundWin()
        {
            if (_playerAudioLoose)
            {
                PlayAudio(_playerRoundLoose);
            }
            else
            {
                PlayAudio(_enemyRoundWin);
            }
            _playerAudioLoose = !_playerAudioLoose;
        }

        private void RPSMiniGameController_OnRoundDraw()
        {
            if (_playerAudioDraw)
            {
                PlayAudio(_playerRoundDraw);
            }
            else
            {
                PlayAudio(_enemyRoundDraw);
            }
            _playerAudioDraw = !_playerAudioDraw;
        }

        /// <summary>
        /// The deciding round raises only this event, not a round event, so both sides' closing
        /// lines are queued here: the winner's first, then the loser's.
        /// </summary>
        private void RPSMiniGameController_OnGameWon(bool playerWon)
        {
            if (playerWon)
            {
                PlayAudio(_playerGameWin);
                PlayAudio(_enemyGameLoose);
            }
            else
            {
                PlayAudio(_enemyGameWin);
                PlayAudio(_playerGameLoose);
            }
        }

        private void PlayAudio(TextContainer container)
        {
            // A missing line is skipped. If the queue is idle, no coroutine starts, so no
            // completion event follows from this call.
            if (container == null)
                return;

            _queuedAudio.Enqueue(container);
            if (!_playingAudio)
            {
                _playingAudio = true;
                StartCoroutine(AudioDelay());
            }
        }

        private IEnumerator AudioDelay()
        {
            // This loop also picks up clips enqueued while earlier ones play, because
            // _playingAudio stays true until the loop ends.
            while (_queuedAudio.Count > 0)
            {
                TextContainer audio = _queuedAudio.Dequeue();
                _audioSource.PlayOneShot(audio.Audio);
                DisplaySubtitles(audio.Text);
                yield return new WaitForSeconds(audio.Audio.length);
                // The canvas is hidden after every clip even when subtitles are off, so
                // _subtitlesCanvas must be assigned either way.
                _subtitlesCanvas.SetActive(false);
                yield return new WaitForSeconds(_delayBetweenAudioClips);
            }
            // The flag is cleared before the event is raised, so a handler that calls PlayAudio
            // starts a fresh coroutine.
            _playingAudio = false;
            OnPlayingAudioCompleted?.Invoke();
        }

        private void DisplaySubtitles(string text)
        {
            if (!_displaySubtitles)
                return;
            _subtitlesCanvas.SetActive(true);
            _subtitlesText.text = text;
        }
    }
}
