/*
 * Runs one lab level in two phases. While planning, the four MoveDorvarel methods feed single steps
 * into a stack of straight run segments, track the planned end cell, refuse steps onto invalid
 * cells and enable Start only while that end cell is the goal. StartDorvarelPath turns the stack
 * into an oldest-first offset array for a PathProgression and builds one progression per enemy.
 * Update then moves everyone through LabLevelView each frame, checks for the robot and an enemy
 * sharing a cell, and on reaching the goal shows the end message before raising OnLevelCompleted.
 * A collision returns to planning and keeps the plan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [RequireComponent(typeof(LabLevelView))]
    [RequireComponent(typeof(LabGameUIController))]
    [RequireComponent(typeof(LabAudioController))]
    public class LabLevelController : MonoBehaviour
    {
        /// <summary>
        /// Walks a start cell through a list of relative offsets. GetCurrentTargetPosition gives
        /// the next cell to head for, and AdvancePath moves on once the caller reports arrival.
        /// BehaviorType decides the end: Stay keeps the last target, Patrol heads back to the start
        /// and loops, PingPong walks the offsets backwards.
        /// </summary>
        private class PathProgression
        {
            /// <summary>
            /// Written by the caller from the view's reported position; this class never changes it
            /// after Reset.
            /// </summary>
            public Vector2Int CurrentGridPosition;
            public int PathIdx;
            public Vector2Int[] Path;
            public LabEnemyBehaviorType BehaviorType;

            private Vector2Int _startPosition;
            private bool _increasing;
            private Vector2Int _currentTargetPosition;

            public PathProgression(Vector2Int startPosition, Vector2Int[] path, LabEnemyBehaviorType behaviorType = LabEnemyBehaviorType.Stay)
            {
                Path = path;
                BehaviorType = behaviorType;
                _startPosition = startPosition;
                Reset();
            }

            public void Reset()
            {
                CurrentGridPosition = _startPosition;
                _increasing = true;
                // An empty path leaves the target at the start cell with PathIdx -1, and
                // AdvancePath then does nothing.
                if (Path.Length != 0)
                {
                    // Example: start (1, 1) with Path[0] = (2, 0) gives the first target (3, 1).
                    _currentTargetPosition = this._startPosition + Path[0];
                    PathIdx = 0;
                }
                else
                {
                    _currentTargetPosition = _startPosition;
                    PathIdx = -1;
                }
            }

            public Vector2Int GetCurrentTargetPosition()
            {
                return _currentTargetPosition;
            }

            public void AdvancePath()
            {
                if (Path.Length == 0)
                {
                    return;
                }

                PathIdx += _increasing ? 1 : -1;
                // A negative index needs _increasing to be false, and only PingPong sets it false,
                // so Stay and Patrol just log here.
                if (PathIdx < 0)
                {
                    switch (BehaviorType)
                    {
                        case LabEnemyBehaviorType.Stay:
                            Debug.LogWarning($"Current path state should not be possible");
                            return;
                        case LabEnemyBehaviorType.Patrol:
                            Debug.LogWarning($"Current path state should not be possible");
                            return;
                        case LabEnemyBehaviorType.PingPong:
                            // Turning at the low end reuses Path[0] forward. Example: start (0,
                            // 0), Path [(2, 0), (0, 1)]; the targets go (2, 0), (2, 1), (2, 0),
                            // (0, 0), then (2, 0) again.
                            PathIdx = 0;
                            _increasing = true;
                            break;
                    }
                }
                else if (PathIdx >= Path.Length)
                {
                    switch (BehaviorType)
                    {
                        case LabEnemyBehaviorType.Stay:
                            return;
                        case LabEnemyBehaviorType.Patrol:
                            // -1 makes the next advance start over at index 0, adding Path[0] to
                            // the start cell.
                            PathIdx = -1;
                            _currentTargetPosition = _startPosition;
                            return;
                        case LabEnemyBehaviorType.PingPong:
                            PathIdx = Path.Length - 1;
                            _increasing = false;
                            break;
                    }
                }
                _currentTargetPosition += Path[PathIdx] * (_increasing ? 1 : -1);
            }
        }


        /// <summary>
        /// Seconds the level end message stays on screen before OnLevelCompleted fires.
        /// </summary>
        [SerializeField]
        [Range(0.5f, 10f)]
        private float _winMessageDisplayTime = 2;


        public event Action OnLevelCompleted;


        /// <summary>
        /// True only during playback; Update does nothing while it is false.
        /// </summary>
        private bool _pathActive;

        private LabLevelView _levelView;
        private LabGameUIController _gameUIController;
        private LabAudioController _audioController;


        private LabLevelModel _currentLevel;

        /// <summary>
        /// Each entry is a straight run along one axis, for example (3, 0) for three cells right;
        /// the top is the latest run.
        /// </summary>
        private Stack<Vector2Int> _dorvarelPath;
        /// <summary>
        /// End cell of the planned path; each step is tested against it, not against the robot's
        /// actual position.
        /// </summary>
        private Vector2Int _currentDorvarelPathPosition;
        /// <summary>
        /// Created on the first StartDorvarelPath of a level and reused afterwards; StartLevel sets
        /// it to null.
        /// </summary>
        private PathProgression _dorvarelPathProgression;

        /// <summary>
        /// Keys compare by StartPosition, so enemies that share a start cell map to one entry.
        /// </summary>
        private Dictionary<LabEnemyBehaviorDefinition, PathProgression> _enemyPathProgressionMapping;


        private void Awake()
        {
            _levelView = GetComponent<LabLevelView>();
            _gameUIController = GetComponent<LabGameUIController>();
            _audioController = GetComponent<LabAudioController>();

            _dorvarelPath = new Stack<Vector2Int>();

            _enemyPathProgressionMapping = new();
        }

        private void Update()
        {
            if (_pathActive)
            {
                AnimateMovement();

                // MovementValid runs first because it handles a collision and ends playback; the
                // goal counts only on a frame with no collision.
                if (MovementValid() && (_dorvarelPathProgression.CurrentGridPosition == _currentLevel.DorvarelGoalPosition))
                {
                    _pathActive = false;
                    StartCoroutine(DisplayLevelEndMessage());
                }
            }
        }


        /// <summary>
        /// Shows the message and plays the sound, waits, hides the message, then raises the event
        /// that makes LabGameController start the next level.
        /// </summary>
        private IEnumerator DisplayLevelEndMessage()
        {
            _gameUIController.ActivateLevelEndMessage();

            _audioController.PlayLevelCompletedAudio();

            yield return new WaitForSeconds(_winMessageDisplayTime);
            _gameUIController.DeactivateLevelEndMessage();

            OnLevelCompleted?.Invoke();
        }

        private void AnimateMovement()
        {
            // When MoveDorvarel returns true, the progression switches to its next target; the grid
            // cell the view reports is stored every frame, arrived or not.
            if (_levelView.MoveDorvarel(Time.deltaTime, _dorvarelPathProgression.GetCurrentTargetPosition(), out var dorvarelPosition))
            {
                _dorvarelPathProgression.AdvancePath();
            }
            _dorvarelPathProgression.CurrentGridPosition = dorvarelPosition;

            foreach (var enemyPathProgression in _enemyPathProgressionMapping)
            {
                if (_levelView.MoveEnemy(enemyPathProgression.Key, Time.deltaTime, enemyPathProgression.Value.GetCurrentTargetPosition(), out var enemyPosition))
                {
                    enemyPathProgression.Value.AdvancePath();
                }
                enemyPathProgression.Value.CurrentGridPosition = enemyPosition;
            }
        }

        /// <summary>
        /// A collision means the robot shares a grid cell with any enemy. Playback stops and the
        /// inputs return, while the planned stack and end cell stay as they were so the plan can be
        /// edited and run again.
        /// </summary>
        private bool MovementValid()
        {
            foreach (var enemyPathProgressions in _enemyPathProgressionMapping.Values)
            {
                if (enemyPathProgressions.CurrentGridPosition == _dorvarelPathProgression.CurrentGridPosition)
                {
                    _levelView.Collide();
                    _gameUIController.ActivateInputs();
                    _audioController.PlayCollisionAudio();

                    _pathActive = false;
                    return false;
                }
            }
            return true;
        }


        public void StartLevel(LabLevelModel level)
        {
            _currentLevel = level;
            _levelView.ChangeLevel(level);

            _pathActive = false;

            _dorvarelPath.Clear();
            _currentDorvarelPathPosition = _currentLevel.DorvarelStartPosition;
            // Cleared so the next StartDorvarelPath builds a new progression from the new start
            // cell.
            _dorvarelPathProgression = null;

            // Enemy progressions belong to the old level's definitions, so they are dropped and
            // rebuilt on the next start.
            _enemyPathProgressionMapping.Clear();


            _gameUIController.ActivateInputs();
            _gameUIController.DeactivateStartButton();
            _gameUIController.DeactivateRemoveLastInputButton();
            _gameUIController.DeactivateClearPathButton();
        }

        public void MoveDorvarelUp()
        {
            // Row index grows downward, so Up subtracts 1 from y.
            DorvarelPathInput(Vector2Int.down);
        }

        public void MoveDorvarelDown()
        {
            DorvarelPathInput(Vector2Int.up);
        }

        public void MoveDorvarelLeft()
        {
            DorvarelPathInput(Vector2Int.left);
        }

        public void MoveDorvarelRight()
        {
            DorvarelPathInput(Vector2Int.right);
        }

        /// <summary>
        /// Undoes one step by adding the opposite step, which AppendDorvarelPath merges into the top
        /// run. Example: top (0, 3) has y &gt; 0, so MoveDorvarelUp adds (0, -1) and the run becomes
        /// (0, 2).
        /// </summary>
        public void RemoveLastInput()
        {
            if (_dorvarelPath.Count == 0)
            {
                return;
            }

            var latestDirection = _dorvarelPath.Peek();
            if (latestDirection.x > 0)
            {
                MoveDorvarelLeft();
            }
            else if (latestDirection.x < 0)
            {
                MoveDorvarelRight();
            }
            else if (latestDirection.y > 0)
            {
                MoveDorvarelUp();
            }
            else
            {
                MoveDorvarelDown();
            }
        }

        public void ClearDorvarelPath()
        {
            // The end cell goes back to the start together with the stack, so later steps are
            // tested from the start cell.
            _dorvarelPath.Clear();
            _currentDorvarelPathPosition = _currentLevel.DorvarelStartPosition;

            _gameUIController.DeactivateRemoveLastInputButton();

            UpdateDorvarelLineRenderer();
            CheckCanReachGoal();
            CheckClearButton();
        }

        public void StartDorvarelPath()
        {
            _pathActive = true;
            if (_dorvarelPathProgression == null)
            {
                // A Stack enumerates newest first, so Reverse gives the oldest-first order the
                // progression walks. Example: pushes (2, 0) then (0, -1) give [(2, 0), (0, -1)].
                // The default Stay behavior leaves the robot at its last cell.
                _dorvarelPathProgression = new PathProgression(_currentLevel.DorvarelStartPosition, _dorvarelPath.Reverse().ToArray());
            }
            else
            {
                _dorvarelPathProgression.Path = _dorvarelPath.Reverse().ToArray();
                _dorvarelPathProgression.Reset();
            }

            foreach (LabEnemyBehaviorDefinition enemy in _currentLevel.EnemyBehaviors)
            {
                // Reset on every start, so each replay begins with enemies back on their start
                // cells.
                if (_enemyPathProgressionMapping.ContainsKey(enemy))
                {
                    _enemyPathProgressionMapping[enemy].Reset();
                }
                else
                {
                    _enemyPathProgressionMapping.Add(enemy, new PathProgression(enemy.StartPosition, enemy.MovementOffsets, enemy.BehaviorType));
                }
            }

            _gameUIController.ActivateAnimationView();
        }


        private void DorvarelPathInput(Vector2Int direction)
        {
            if (CheckMovePossible(direction))
            {
                AppendDorvarelPath(direction);
            }
            else
            {
                // A refused step changes no state; the view gets the planned end cell and the
                // direction to show the block.
                _levelView.AnimateInvalidInput(_currentDorvarelPathPosition, direction);
                _audioController.PlayPathBlockedAudio();
            }
        }

        private bool CheckMovePossible(Vector2Int direction)
        {
            var targetPosition = _currentDorvarelPathPosition + direction;
            // A cell is valid when it lies inside the grid and its tile is walkable.
            return _currentLevel.IsPositionValid(targetPosition);
        }

        private void AppendDorvarelPath(Vector2Int direction)
        {
            // The first run also enables the remove button.
            if (_dorvarelPath.Count == 0)
            {
                _dorvarelPath.Push(direction);
                _gameUIController.ActivateRemoveLastInputButton();
            }
            else if (Vector2.Dot(direction, _dorvarelPath.Peek()) == 0)
            {
                _dorvarelPath.Push(direction);
            }
            else
            {
                // A step on the same axis merges into the top run. Example: top (2, 0) plus right
                // gives (3, 0) and plus left gives (1, 0); a top of (1, 0) plus left becomes zero
                // and the run is dropped.
                var accumulatedDirection = _dorvarelPath.Pop();
                accumulatedDirection += direction;
                if (accumulatedDirection != Vector2Int.zero)
                {
                    _dorvarelPath.Push(accumulatedDirection);
                }
                else if (_dorvarelPath.Count == 0)
                {
                    // Only when the dropped run was the last one is there nothing left to remove.
                    _gameUIController.DeactivateRemoveLastInputButton();
                }
            }

            UpdateDorvarelLineRenderer();
            _currentDorvarelPathPosition += direction;
            CheckCanReachGoal();
            CheckClearButton();
        }


        private void UpdateDorvarelLineRenderer()
        {
            // Passed oldest first, the order the runs are walked.
            _levelView.UpdateDorvarelPath(_dorvarelPath.Reverse());
        }

        private void CheckCanReachGoal()
        {
            // Only the end cell counts: a plan that crosses the goal and goes on keeps Start
            // disabled.
            if (_currentDorvarelPathPosition == _currentLevel.DorvarelGoalPosition)
            {
                _gameUIController.ActivateStartButton();
            }
            else
            {
                _gameUIController.DeactivateStartButton();
            }
        }

        private void CheckClearButton()
        {
            if (_dorvarelPath.Count > 0)
            {
                _gameUIController.ActivateClearPathButton();
            }
            else
            {
                _gameUIController.DeactivateClearPathButton();
            }
        }
    }
}
