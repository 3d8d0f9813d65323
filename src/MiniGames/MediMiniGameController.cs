/*
 * Runs the pill game as a four-state machine. The power button, the stop button and the patient
 * choice move it between states, and each transition tells the animation, screen, funnel, cup and
 * audio components what to do. During collection, Update ticks a timer; each completion spawns one
 * pill through the funnel and restarts the timer with a random delay. The cup's static event feeds
 * catches back here. A wrong pill resets the counts, and a finished set marks that patient's quest
 * condition before control is handed back to the scene.
 */
using System.Collections.Generic;
using System.Linq;
using SYNEDOR.Dorvarel.Conditions;
using SYNEDOR.Dorvarel.Utility;
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [RequireComponent(typeof(MediMiniGameUIController))]
    [RequireComponent(typeof(MediMiniGameDorvarelController))]
    [RequireComponent(typeof(MediMiniGameAudioController))]
    public class MediMiniGameController : MonoBehaviour
    {
        [Header("Options")]
        [SerializeField, Range(3, 10)]
        private int _pillsPerPatient = 5;
        [SerializeField]
        private float _minPillSpawnDelay = 2.0f;
        [SerializeField]
        private float _maxPillSpawnDelay = 5.0f;
        /// <summary>
        /// Chance that a spawn ignores what is still needed and picks any size. Each wrong pill
        /// lowers it by _randomChanceDecay, so 0.2 becomes 0.1 and then 0.0, and it never goes
        /// below 0.
        /// </summary>
        [SerializeField, Range(0.0f, 1.0f)]
        private float _randomPillPercent = 0.2f;
        [SerializeField, Range(0.0f, 1.0f)]
        private float _randomChanceDecay = 0.1f;

        [Header("MediMaster Components")]
        [SerializeField] private MediMasterAnimationController _animationController;
        [SerializeField] private MediMasterUIController _uiController;
        [SerializeField] private FunnelController _funnelController;
        [SerializeField] private MediCupController _cupController;

        [Header("Quest Conditions")]
        [SerializeField] private BasicCondition _pillsPreparedPatient1;
        [SerializeField] private BasicCondition _pillsPreparedPatient2;

        private enum MediGameState
        {
            Standby,
            PatientSelection,
            PillCollection,
            CollectionCompleted
        }

        private MediMiniGameUIController _gameUIController;
        private MediMiniGameDorvarelController _gameDorvarelController;
        private MediMiniGameAudioController _gameAudioController;

        private MediGameState _gameState;

        /// <summary>
        /// -1 means no patient has been chosen yet, which lets the first selection keep the set
        /// generated in Start.
        /// </summary>
        private int _currentPatient = -1;

        private int _requiredSmallPills;
        private int _requiredMediumPills;
        private int _requiredLargePills;

        private int _collectedSmallPills;
        private int _collectedMediumPills;
        private int _collectedLargePills;

        private Timer _spawnTimer;

        private void Awake()
        {
            _gameUIController = GetComponent<MediMiniGameUIController>();
            _gameDorvarelController = GetComponent<MediMiniGameDorvarelController>();
            _gameAudioController = GetComponent<MediMiniGameAudioController>();
        }

        private void Start()
        {
            // Puts the machine into standby as if switched off rather than stopped, then generates
            // the first required set so the first patient selection can use it.
            TransitionToStandby(false, true);

            GeneratePillSet();

            _spawnTimer = new Timer(_minPillSpawnDelay);
            _spawnTimer.OnTimerCompleted += OnSpawnTimerCompleted;
        }

        private void Update()
        {
            // Only the collection state advances the spawn timer, so pills stop falling as soon as
            // the state changes.
            if (_gameState != MediGameState.PillCollection)
            {
                return;
            }

            _spawnTimer.Tick(Time.deltaTime);
        }

        private void OnEnable()
        {
            // The cup event is static, so the handler is added on enable and removed on disable;
            // while this component is disabled, caught pills are not counted.
            MediCupController.OnPillCollected += MediCupController_OnPillCollected;
        }

        private void OnDisable()
        {
            MediCupController.OnPillCollected -= MediCupController_OnPillCollected;
        }

        /// <summary>
        /// Negative delays revert to their defaults and a reversed pair is swapped, so the minimum
        /// never exceeds the maximum when StartSpawnCycle picks a delay.
        /// </summary>
        private void OnValidate()
        {
            if (_minPillSpawnDelay < 0.0f)
            {
                _minPillSpawnDelay = 2.0f;
            }

            if (_maxPillSpawnDelay < 0.0f)
            {
                _maxPillSpawnDelay = 5.0f;
            }

            if (_minPillSpawnDelay > _maxPillSpawnDelay)
            {
                (_minPillSpawnDelay, _maxPillSpawnDelay) = (_maxPillSpawnDelay, _minPillSpawnDelay);
            }
        }

        public void IOButtonPressed()
        {
            // The power button ends a finished game and starts patient selection from standby. It
            // is ignored mid-collection, and from patient selection it returns to standby with the
            // standby voice line.
            if (_gameState == MediGameState.CollectionCompleted)
            {
                TransitionToStandbyGameCompleted();
                return;
            }

            if (_gameState == MediGameState.Standby)
            {
                TransitionToPatientSelection();
                return;
            }

            if (_gameState == MediGameState.PillCollection)
            {
                return;
            }

            _gameAudioController.PlayStandbyAudio();
            TransitionToStandby(false, false);
        }

        public void StopButtonPressed()
        {
            _animationController.StopPressed();

            if (_gameState == MediGameState.CollectionCompleted)
            {
                TransitionToStandbyGameCompleted();
                return;
            }

            if (_gameState == MediGameState.Standby)
            {
                return;
            }

            _gameAudioController.PlayStoppedAudio();
            TransitionToStandby(true, false);
        }

        public void PatientSelected(int selectedPatient)
        {
            // Only switching to a different patient draws a new set; reselecting the same patient,
            // for example after a stop, keeps the same counts.
            if (_currentPatient != -1 && _currentPatient != selectedPatient)
            {
                GeneratePillSet();
            }

            _collectedSmallPills = 0;
            _collectedMediumPills = 0;
            _collectedLargePills = 0;

            _currentPatient = selectedPatient;

            _uiController.DisplayMedicineCollectionScreen(_requiredSmallPills, _requiredMediumPills, _requiredLargePills);

            _cupController.ClearPills();
            _cupController.ActivateControl();

            StartSpawnCycle();

            _gameAudioController.PlayPillCollectionAudio();

            _gameState = MediGameState.PillCollection;
        }

        private void GeneratePillSet()
        {
            // _pillsPerPatient range at least 3, so one of each required
            _requiredSmallPills = 1;
            _requiredMediumPills = 1;
            _requiredLargePills = 1;

            // Runs _pillsPerPatient minus 3 times, each time adding one pill to a random size. The
            // integer Random.Range(0, 3) yields 0 to 2, so the default branch is not reached.
            for (int i = _pillsPerPatient - 3; i > 0; i--)
            {
                int index = Random.Range(0, 3);
                switch (index)
                {
                    case 0:
                        _requiredSmallPills++;
                        break;
                    case 1:
                        _requiredMediumPills++;
                        break;
                    case 2:
                        _requiredLargePills++;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each spawn immediately schedules the next, so pills keep falling until the state leaves
        /// PillCollection or the timer is stopped on completion.
        /// </summary>
        private void OnSpawnTimerCompleted()
        {
            _funnelController.Spawn(GetRandomPillType());
            StartSpawnCycle();
        }

        private PillType GetRandomPillType()
        {
            // Candidates are the sizes still missing; with 2 small required and 2 collected, only
            // medium and large remain.
            HashSet<PillType> options = new HashSet<PillType>();

            if (_requiredSmallPills > _collectedSmallPills)
            {
                options.Add(PillType.Small);
            }
            if (_requiredMediumPills > _collectedMediumPills)
            {
                options.Add(PillType.Medium);
            }
            if (_requiredLargePills > _collectedLargePills)
            {
                options.Add(PillType.Large);
            }

            // When nothing is missing, or when the roll is at or below _randomPillPercent, any of
            // the three sizes may come, including one that is no longer needed.
            if (Random.Range(0.0f, 1.0f) <= _randomPillPercent || options.Count == 0)
            {
                int index = Random.Range(0, 3);

                return index switch
                {
                    0 => PillType.Small,
                    1 => PillType.Medium,
                    _ => PillType.Large,
                };
            }

            return options.ElementAt(Random.Range(0, options.Count));
        }

        private void MediCupController_OnPillCollected(PillType pillType)
        {
            UpdateCollectedPills(pillType);

            // The screen shows what is still missing. After a wrong pill these values come from
            // the counts just zeroed, so the full set is shown again.
            _uiController.UpdateRequiredPills(
                _requiredSmallPills - _collectedSmallPills,
                _requiredMediumPills - _collectedMediumPills,
                _requiredLargePills - _collectedLargePills);

            // Also runs after a wrong pill, but it cannot complete then, because every count was
            // zeroed and each size needs at least one.
            CheckPillSetCompleted();
        }

        /// <summary>
        /// A catch counts as wrong only when it pushes a size past its requirement; with 2 large
        /// required, the third large caught triggers the reset.
        /// </summary>
        private void UpdateCollectedPills(PillType pillType)
        {
            switch (pillType)
            {
                case PillType.Small:
                    _collectedSmallPills++;
                    if (_collectedSmallPills > _requiredSmallPills)
                    {
                        WrongPillCollected();
                    }
                    break;
                case PillType.Medium:
                    _collectedMediumPills++;
                    if (_collectedMediumPills > _requiredMediumPills)
                    {
                        WrongPillCollected();
                    }
                    break;
                case PillType.Large:
                    _collectedLargePills++;
                    if (_collectedLargePills > _requiredLargePills)
                    {
                        WrongPillCollected();
                    }
                    break;
                default:
                    break;
            }
        }

        private void WrongPillCollected()
        {
            _uiController.DisplayWrongPillCollectedScreen();
            _cupController.ClearPills();

            // reset since all perviously collected pills are ejected through the bottom of the cup
            _collectedSmallPills = 0;
            _collectedMediumPills = 0;
            _collectedLargePills = 0;

            _uiController.UpdateRequiredPills(_requiredSmallPills, _requiredMediumPills, _collectedLargePills);

            // The lowered chance, clamped at 0, stays in the field for the rest of the session,
            // including later patients.
            _randomPillPercent = Mathf.Max(0.0f, _randomPillPercent - _randomChanceDecay);

            _gameAudioController.PlayWrongPillAudio();
        }

        private void CheckPillSetCompleted()
        {
            if (_collectedSmallPills >= _requiredSmallPills && _collectedMediumPills >= _requiredMediumPills && _collectedLargePills >= _requiredLargePills)
            {
                // Only patients 1 and 2 set a quest condition; any other number still completes
                // the set.
                if (_currentPatient == 1)
                {
                    _pillsPreparedPatient1.SetState(true);
                }
                else if (_currentPatient == 2)
                {
                    _pillsPreparedPatient2.SetState(true);
                }

                TransitionToCollectionCompleted();
            }
        }

        private void StartSpawnCycle()
        {
            if (_minPillSpawnDelay == _maxPillSpawnDelay)
            {
                _spawnTimer.Reset();
            }
            else
            {
                _spawnTimer.Reset(Random.Range(_minPillSpawnDelay, _maxPillSpawnDelay));
            }

            _spawnTimer.Start();
        }

        private void TransitionToStandby(bool stopped, bool init = false)
        {
            // Only a power-off moves the button and the light here; on a stop, StopPressed has
            // already done so.
            if (!stopped)
            {
                _animationController.IOPressed(false);
            }

            _uiController.DisplayStandbyScreen(init);

            _funnelController.StopMove(!stopped);

            _cupController.DeactivateControl();
            _cupController.ClearPills();

            _gameState = MediGameState.Standby;
        }

        private void TransitionToStandbyGameCompleted()
        {
            // Finishing first behaves like a power-off. Then Dorvarel's grab shows the cup in
            // hand, and the mini-game camera and scene objects are restored.
            TransitionToStandby(false, false);

            _gameDorvarelController.ActivateDorvarelCup();
            _gameUIController.EndMediMiniGame();
        }

        private void TransitionToPatientSelection()
        {
            _animationController.IOPressed(true);

            _uiController.DisplayPatientSelection();

            _funnelController.StartMove();

            _gameAudioController.PlayPatientSelectionAudio();

            _gameState = MediGameState.PatientSelection;
        }

        private void TransitionToCollectionCompleted()
        {
            // The timer is stopped and cup control is turned off before the completed screen
            // appears, so no further pills spawn during it.
            _spawnTimer.Stop();

            _cupController.DeactivateControl();

            _uiController.DisplayCollectionCompletedScreen();

            _gameAudioController.PlayCollectionCompletedAudio();

            _gameState = MediGameState.CollectionCompleted;
        }
    }
}
