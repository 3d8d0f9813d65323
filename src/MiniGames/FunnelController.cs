/*
 * Moves a pill funnel back and forth between two border points and drops pills from it, pausing
 * after each drop. Update does nothing until StartMove. While moving, it either steps toward the
 * current border or, after a Spawn, ticks the rest timer, whose completion callback lets motion
 * resume. StopMove either freezes the funnel in place or sends it back to the first border before
 * stopping. Both variants clean up pills through the PillSpawner on the same object and stop the
 * movement sound.
 */
using SYNEDOR.Dorvarel.Utility;
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [RequireComponent(typeof(PillSpawner))]
    public class FunnelController : MonoBehaviour
    {
        #region References
        #region Movement
        [Header("Movement")]
        /// <summary>
        /// Position reference for the first boarder to which the funnel moves on start.
        /// </summary>
        [SerializeField]
        private Transform _boarder0;
        /// <summary>
        /// Position reference for the second boarder to which the funnel moves second.
        /// </summary>
        [SerializeField]
        private Transform _boarder1;
        /// <summary>
        /// Speed at which the funnel travels from boarder to boarder.
        /// </summary>
        [SerializeField]
        private float _moveSpeed;
        /// <summary>
        /// Time span after spawning a pill in which no new pill can be spawned.
        /// </summary>
        [SerializeField]
        private float _restDuration;
        #endregion
        #region Spawning
        [Header("Spawning")]
        /// <summary>
        /// Position at which new pills are spawned.
        /// </summary>
        [SerializeField]
        private Transform _spawnPoint;
        #endregion
        #region Audio
        [Header("Audio")]
        /// <summary>
        /// Audio source for the funnel movement sound.
        /// </summary>
        [SerializeField]
        private AudioSource _audioSource;
        /// <summary>
        /// Audio clip representing the funnel moving between boarders.
        /// </summary>
        [SerializeField]
        private AudioClip _movementSound;
        #endregion
        #endregion

        #region Runtime
        /// <summary>
        /// If the funnel currently is supposed to move.
        /// </summary>
        private bool _moving;
        /// <summary>
        /// If the funnel is in a pause state where the RestingDuration applies for spawning pills.
        /// </summary>
        private bool _resting;
        /// <summary>
        /// Associated timer that gets started when spawning a new pill with a duration of <see cref="_restDuration"/>.
        /// </summary>
        private Timer _restingTimer;
        /// <summary>
        /// If the second boarder is the current target (otherwise its the first boarder).
        /// </summary>
        private bool _move01;
        /// <summary>
        /// If the funnel is supposed to return to its first boarder after being on its second boarder.
        /// </summary>
        private bool _moveToStart;
        /// <summary>
        /// The associated spawner managing the lifecycle of the pills.
        /// </summary>
        private PillSpawner _spawner;
        #endregion

        #region Unity lifecycle
        private void Awake()
        {
            // Starts idle at the first border with the second border as the first target. The
            // timer callback is wired only here, so Spawn just resets and restarts the timer.
            _moving = false;
            _resting = false;

            transform.position = _boarder0.position;
            _move01 = true;
            _moveToStart = false;
            // The duration is passed by value, so changing _restDuration after Awake does not
            // affect this timer.
            _restingTimer = new Timer(_restDuration);
            _restingTimer.OnTimerCompleted += RestingDone;

            _spawner = GetComponent<PillSpawner>();
        }

        private void Start()
        {
            SetupAudioSource();
        }

        private void SetupAudioSource()
        {
            _audioSource.clip = _movementSound;
            _audioSource.loop = true;
            // Loops the clip but keeps it silent until StartMove plays it.
            _audioSource.Stop();
        }

        private void Update()
        {
            if (!_moving)
            {
                return;
            }

            // While resting, the funnel stays in place. Movement resumes once the timer calls
            // RestingDone.
            if (_resting)
            {
                _restingTimer.Tick(Time.deltaTime);
            }
            else
            {
                Move();
            }
        }
        #endregion

        private void Move()
        {
            // The speed is in units per second; for example, 2 units/s over a 0.5 s frame moves 1
            // unit. MoveTowards never overshoots, so the arrival check below can pass.
            transform.position = Vector3.MoveTowards(transform.position, GetCurrentTarget().position, _moveSpeed * Time.deltaTime);

            // On arrival, a return trip ends movement and sets the second border as the next
            // target. Otherwise the target flips to the other border.
            if (Vector3Extension.Distance(transform.position, GetCurrentTarget().position) < Mathf.Epsilon) // Reached Target
            {
                if (_moveToStart)
                {
                    _moving = false;
                    _move01 = true;
                }
                else
                {
                    _move01 = !_move01;
                }
            }
        }

        public void StartMove()
        {
            // Clears any pending rest or return trip. The funnel continues from where it is toward
            // the current target.
            _moving = true;
            _resting = false;
            _moveToStart = false;
            _audioSource.Play();
        }

        /// <summary>
        /// Stops movement behaviour and if <paramref name="resetPosition"/> returns the funnel to the first boarder, else it just stops.
        /// </summary>
        /// <param name="resetPosition">If we return to the first boarder or just stop moving.</param>
        public void StopMove(bool resetPosition)
        {
            _restingTimer.Stop();
            // With a reset, the rest state is cleared so Update keeps moving the funnel home.
            // Without a reset, movement stops and the rest flag stays until StartMove clears it.
            if (resetPosition)
            {
                _resting = false;
                _moveToStart = true;
            }
            else
            {
                _moving = false;
            }
            _spawner.CleanupPills(false);
            _audioSource.Stop();
        }

        public void Spawn(PillType type)
        {
            // Each spawn resets and restarts the rest timer and pauses movement. Nothing here
            // rejects a spawn while a rest is already running.
            _restingTimer.Reset();
            _restingTimer.Start();
            _resting = true;
            _spawner.SpawnPill(type, _spawnPoint);
        }

        public void ClearPills()
        {
            _spawner.CleanupPills(true);
        }

        private void RestingDone()
        {
            _resting = false;
        }

        private Transform GetCurrentTarget()
        {
            // A return trip always targets the first border and overrides the back-and-forth flag.
            if (_moveToStart)
            {
                return _boarder0;
            }

            return _move01 ? _boarder1 : _boarder0;
        }
    }
}
