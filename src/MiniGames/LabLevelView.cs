/*
 * Draws a lab level on a Unity UI grid and animates the robot, its goal marker, the enemies and
 * the warning markers over it. ChangeLevel sizes and fills the grid tiles at once, and a coroutine
 * places the entity objects one frame later; Init creates those objects lazily under the grid's
 * parent. Every grid coordinate becomes a position by looking up the matching tile child, so the
 * tiles must exist before any move, path or warning call. Move calls advance one frame step and
 * report arrival, warnings run as timed coroutines, and the level-design methods read the grid
 * back into the level model or destroy everything built.
 */
using System.Collections;
using System.Collections.Generic;
using SYNEDOR.Dorvarel.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace SYNEDOR.Dorvarel.MiniGames
{
    /// <summary>
    /// Handles the ingame visual representation of the game state.
    /// </summary>
    public class LabLevelView : MonoBehaviour
    {
        #region Leveldesign
        #region Enemy Offsetting
        /// <summary>
        /// In percent how much the enemy patterns will be offset to the middle of the walkable path (x,y).
        /// Used for better visual representation on the overlapping lines.
        /// </summary>
        private float[] _enemyLineRendererOffsetPercent = new float[]
        {
            -0.25f, 0.25f,
            -0.1f, 0.1f,
            -0.175f, 0.175f
        };
        #endregion
        #region Setup
        /// <summary>
        /// Time in seconds an entity needs to move 1 tile at a speed of 1.
        /// </summary>
        [SerializeField]
        [Tooltip("Time in seconds an entity needs to move 1 tile at a speed of 1.")]
        [Range(0.1f, 10.0f)]
        private float _animationSpeed = 1.0f;

        /// <summary>
        /// Time in seconds a warning is displayed (e.g. crash)
        /// </summary>
        [SerializeField]
        [Range(0.1f, 5.0f)]
        private float _warningDisplayTime = 1.0f;
        #endregion
        #endregion

        #region References
        [Header("Scene Objects")]

        /// <summary>
        /// The grid layout group for the lab level in the scene.
        /// </summary>
        [SerializeField]
        private GridLayoutGroup _labGrid;

        [Header("Visuals")]
        /// <summary>
        /// The visual definitions for the tile types.
        /// </summary>
        [SerializeField]
        private LabTileVisualDefinitions _tileVisuals;

        /// <summary>
        /// The prefab used for the tile visuals.
        /// </summary>
        [SerializeField]
        private GameObject _tilePrefab;

        /// <summary>
        /// The prefab used for the dorvarel visual.
        /// </summary>
        [SerializeField]
        private GameObject _dorvarelVisualPrefab;
        /// <summary>
        /// The prefab used for the dorvarel goal visual.
        /// </summary>
        [SerializeField]
        private GameObject _dorvarelGoalPrefab;
        /// <summary>
        /// The prefab used for the enemy visual.
        /// </summary>
        [SerializeField]
        private GameObject _enemyVisualPrefab;
        /// <summary>
        /// The prefab used for the crash visual.
        /// </summary>
        [SerializeField]
        private GameObject _crashPrefab;
        /// <summary>
        /// The prefab used for the blocked visual.
        /// </summary>
        [SerializeField]
        private GameObject _blockedPrefab;
        /// <summary>
        /// The prefab used for the bed visual.
        /// </summary>
        [SerializeField]
        private GameObject _bedVisualPrefab;
        #endregion

        [Header("Settings")]
        /// <summary>
        /// Total width a single level can take up.
        /// </summary>
        [SerializeField]
        private float _labAreaWidth;
        /// <summary>
        /// Total hight a single level can take up.
        /// </summary>
        [SerializeField]
        private float _labAreaHight;

        [Header("Testing and Leveldesign")]
        /// <summary>
        /// The level which gets loaded and used for setup in editor mode for level design (Custom editor -> see MinigameLabEditor.cs).
        /// </summary>
        [SerializeField]
        private LabLevelModel _currentLevel;

        #region Hidden Testing and Leveldesign
        #region Runtime
        /// <summary>
        /// Cell width in the grid's local units. Cells are square, so the same value also serves as
        /// the height. GetGridCoordinates and the blocked marker use it, while movement uses
        /// GetGridSizeInWorldSpace.
        /// </summary>
        public float GridSize => _labGrid.cellSize.x;
        /// <summary>
        /// Side length of one square cell, as computed in SetupGrid.
        /// </summary>
        private float _currentTileSize;
        /// <summary>
        /// Scale for the robot, goal and enemies: tile size divided by 200, so a 100-unit tile
        /// gives 0.5. The warning markers use this value but never go below 1.
        /// </summary>
        private float _entityScaleFactor;
        #endregion
        #region Leveldesign
        /// <summary>
        /// Index into _enemyLineRendererOffsetPercent for the enemy being set up. SetupEnemies sets
        /// it before each SetupEnemy call and UpdateLineRenderer reads it, so these two steps must
        /// stay in that order.
        /// </summary>
        private int _currentEnemyLineRendererOffsetIdx;
        #endregion
        #endregion

        #region Runtime
        #region Runtime objects
        /// <summary>
        /// Created lazily by Init and kept across level changes, so each level reuses them instead
        /// of rebuilding them.
        /// </summary>
        private GameObject _dorvarel;
        private GameObject _dorvarelGoal;
        /// <summary>
        /// Enemy objects pooled by index. When a level has fewer enemies, the surplus objects are
        /// deactivated, not destroyed.
        /// </summary>
        private List<GameObject> _enemies;
        /// <summary>
        /// Links each enemy definition of the current level to its object. It is rebuilt on every
        /// setup, so MoveEnemy and the crash reset can find enemies by definition.
        /// </summary>
        private Dictionary<LabEnemyBehaviorDefinition, GameObject> _enemyMapping;
        private GameObject _crashObject;
        private GameObject _blockedObject;
        #endregion
        #region Coroutines
        /// <summary>
        /// Non-null while the matching warning coroutine runs. Each coroutine clears its own handle
        /// when it finishes.
        /// </summary>
        private Coroutine _crashCoroutine;
        private Coroutine _blockedCoroutine;
        #endregion
        #endregion
        #region Unity lifecycle
        private void OnDestroy()
        {
            // Stops the crash, blocked and setup coroutines started by this component, so none of
            // them touches objects after destruction.
            StopAllCoroutines();
        }
        #endregion
        #region Public methods
        #region Movement
        public bool MoveDorvarel(float deltaTime, Vector2Int targetGridCoordinates, out Vector2Int currentGridCoordinates)
        {
            // Uses the level's robot speed. Returns true once the robot sits on the target tile.
            return MoveEntity(_dorvarel, deltaTime, _currentLevel.DorvarelSpeed, targetGridCoordinates, out currentGridCoordinates);
        }

        public bool MoveEnemy(LabEnemyBehaviorDefinition enemyDefinition, float deltaTime, Vector2Int targetGridCoordinates, out Vector2Int currentGridCoordinates)
        {
            // The dictionary indexer throws if the definition is not one of the current level's,
            // because the mapping holds only those.
            return MoveEntity(_enemyMapping[enemyDefinition], deltaTime, enemyDefinition.MovementSpeed, targetGridCoordinates, out currentGridCoordinates);
        }

        private bool MoveEntity(GameObject entity, float deltaTime, float speed, Vector2Int targetGridCoordinates, out Vector2Int currentGridCoordinates)
        {
            // Step length in world units per frame. For example, animation speed 1, entity speed
            // 2, a 0.016 s frame and cells 50 world units apart give 1 * 2 * 0.016 * 50 = 1.6
            // units, so one tile takes about 31 frames, roughly 0.5 s.
            float moveDelta = _animationSpeed * speed * deltaTime * GetGridSizeInWorldSpace();
            Vector3 targetPosition = GetGridPosition(targetGridCoordinates);

            // MoveTowards never overshoots, so the entity lands exactly on the target and the
            // arrival check below can succeed.
            Vector3 newPosition = Vector3.MoveTowards(entity.transform.position, targetPosition, moveDelta);
            entity.transform.position = newPosition;
            // The coordinates are rounded, so they switch to the next tile once the entity is past
            // the halfway point of a step.
            currentGridCoordinates = GetGridCoordinates(entity.transform.localPosition);
            return Vector3Extension.Distance(newPosition, targetPosition) <= Mathf.Epsilon;
        }
        #endregion

        #region LineRenderer
        public void UpdateDorvarelPath(IEnumerable<Vector2Int> newPath)
        {
            // The robot's path starts at the level's start tile and is drawn with no diagonal
            // offset and no closing segment.
            UpdateLineRenderer(_dorvarel.GetComponent<LineRenderer>(), _currentLevel.DorvarelStartPosition, newPath, false, true);
        }
        #endregion

        public void Collide()
        {
            // We are already running a crash coroutine, no new one can be started!
            if (_crashCoroutine != null)
            {
                Debug.LogWarning("Already displaying crash!");
                return;
            }

            _crashCoroutine = StartCoroutine(Crash());
        }

        private IEnumerator Crash()
        {
            _crashObject.SetActive(true);
            // The marker is placed at the robot's position at the moment of the crash and does not
            // follow it afterwards.
            _crashObject.transform.position = _dorvarel.transform.position;

            yield return new WaitForSeconds(_warningDisplayTime);

            _crashObject.SetActive(false);
            // After the warning time, the robot and every mapped enemy return to their start
            // tiles.
            _dorvarel.transform.position = GetGridPosition(_currentLevel.DorvarelStartPosition);
            foreach (KeyValuePair<LabEnemyBehaviorDefinition, GameObject> enemyMapping in _enemyMapping)
            {
                enemyMapping.Value.transform.position = GetGridPosition(enemyMapping.Key.StartPosition);
            }

            _crashCoroutine = null;
        }

        public void AnimateInvalidInput(Vector2Int dorvarelPathPosition, Vector2Int invalidDirection)
        {
            // A new blocked input replaces a running warning, so the marker jumps to the new spot
            // and its display time starts over.
            if (_blockedCoroutine != null)
            {
                StopCoroutine(_blockedCoroutine);
                _blockedCoroutine = null;
            }
            _blockedCoroutine = StartCoroutine(Blocked(dorvarelPathPosition, invalidDirection));
        }

        private IEnumerator Blocked(Vector2Int dorvarelPathPosition, Vector2Int invalidDirection)
        {
            _blockedObject.SetActive(true);

            Vector3 dorvarelLastPosition = GetGridPosition(dorvarelPathPosition);
            // Grid rows grow downward while local y grows upward, so the y part is negated. For
            // example, (0,1), one row down, becomes (0,-1,0).
            Vector3 direction = new Vector3(invalidDirection.x, -1 * invalidDirection.y, 0);
            // Places the marker half a cell from the tile's local position toward the blocked
            // neighbour, which puts it on the edge between the two tiles.
            _blockedObject.transform.localPosition = _labGrid.transform.GetChild(GetTileIdx(dorvarelPathPosition)).localPosition + 0.5f * GridSize * direction;


            yield return new WaitForSeconds(_warningDisplayTime);

            _blockedObject.SetActive(false);
            _blockedCoroutine = null;
        }

        /// <summary>
        /// Activates the visuals of the given level and sets up the scene.
        /// </summary>
        /// <param name="level">The level we want to load.</param>
        public void ChangeLevel(LabLevelModel level)
        {
            _currentLevel = level;
            // The grid is built first because placing the entities reads tile positions, so the
            // tiles must exist before NextFrameSetup runs.
            SetupGrid();
            StartCoroutine(NextFrameSetup());
        }
        #endregion

        #region Setup methods
        private IEnumerator NextFrameSetup()
        {
            yield return null;

            // NOTE:: MegaHack because objects in the scene seem to get destroyed at the first frame if initialized immediately.
            SetupDorvarel();
            SetupEnemies();

            // The warning markers scale with the tiles but never shrink below their prefab size.
            _crashObject.transform.localScale = Vector3.one * Mathf.Max(_entityScaleFactor, 1f);
            _blockedObject.transform.localScale = Vector3.one * Mathf.Max(_entityScaleFactor, 1f);
        }

        private void SetupGrid()
        {
            // With the FixedRowCount constraint set in Init, the layout group takes the rows from
            // here and derives the columns from the child count.
            _labGrid.constraintCount = _currentLevel.LabTiles.RowCount;
            // Picks the largest square cell that fits both dimensions. For example, an 800 by 600
            // area with 10 columns and 5 rows gives min(80, 120) = 80.
            _currentTileSize = Mathf.Min(_labAreaWidth / _currentLevel.LabTiles.ColCount, _labAreaHight / _currentLevel.LabTiles.RowCount);
            _labGrid.cellSize = new Vector2(_currentTileSize, _currentTileSize);
            _entityScaleFactor = _currentTileSize / 200f;

            FillGrid();
        }

        private void FillGrid()
        {
            int requiredChildren = _currentLevel.LabTiles.RowCount * _currentLevel.LabTiles.ColCount;
            // Reuses existing tile children: only the missing ones are created, and extra ones are
            // hidden instead of destroyed.
            if (_labGrid.transform.childCount < requiredChildren)
            {
                for (int i = _labGrid.transform.childCount; i < requiredChildren; i += 1)
                {
                    Instantiate(_tilePrefab, _labGrid.transform);
                }
            }
            else if (_labGrid.transform.childCount > requiredChildren)
            {
                for (int i = _labGrid.transform.childCount - 1; i >= requiredChildren; i -= 1)
                {
                    _labGrid.transform.GetChild(i).gameObject.SetActive(false);
                }
            }

            int currentChildIdx = 0;
            // Fills in row-major order, so child index = row * columns + col, the same order
            // GetTileIdx uses.
            for (int r = 0; r < _currentLevel.LabTiles.RowCount; r++)
            {
                for (int c = 0; c < _currentLevel.LabTiles.ColCount; c++)
                {
                    _labGrid.transform.GetChild(currentChildIdx).gameObject.SetActive(true);
                    SetGridTile(_labGrid.transform.GetChild(currentChildIdx).gameObject, r, c);
                    currentChildIdx += 1;
                }
            }
        }

        // NOTE:: This is really ugly... but there are quite some rotations for details in the tilesets.
        private void SetGridTile(GameObject tile, int row, int col)
        {
            // The sprite is chosen by type, at random among its variants. Wall sprites are then
            // rotated according to which of the four neighbours are walls. Neighbours outside the
            // grid count as non-walls.
            LabTileType tileConfig = _currentLevel.LabTiles[row, col];

            tile.GetComponent<Image>().sprite = _tileVisuals.GetSprite(tileConfig);

            bool topSideWall = _currentLevel.LabTiles.GridCoordinatesValid(row - 1, col) ? _currentLevel.LabTiles[row - 1, col].IsWall() : false;
            bool bottomSideWall = _currentLevel.LabTiles.GridCoordinatesValid(row + 1, col) ? _currentLevel.LabTiles[row + 1, col].IsWall() : false;
            bool leftSideWall = _currentLevel.LabTiles.GridCoordinatesValid(row, col - 1) ? _currentLevel.LabTiles[row, col - 1].IsWall() : false;
            bool rightSideWall = _currentLevel.LabTiles.GridCoordinatesValid(row, col + 1) ? _currentLevel.LabTiles[row, col + 1].IsWall() : false;

            // Resets the rotation first because tiles are reused and would otherwise keep a
            // rotation from an earlier level.
            tile.transform.localRotation = Quaternion.identity;

            switch (tileConfig)
            {
                case LabTileType.Wall_Straight:
                    // A straight wall turns 90 degrees only when a wall lies above it, which makes
                    // it a vertical run.
                    if (topSideWall)
                    {
                        tile.transform.Rotate(0, 0, 90);
                        break;
                    }
                    break;
                case LabTileType.Wall_Corner:
                    // A corner is oriented only by the top and left neighbours. With neither of
                    // them a wall, the sprite keeps its default orientation.
                    if (topSideWall && leftSideWall) // TL
                    {
                        tile.transform.Rotate(0, 0, 180);
                    }
                    else if (topSideWall) // TR
                    {
                        tile.transform.Rotate(0, 0, 90);
                    }
                    else if (leftSideWall) // BL
                    {
                        tile.transform.Rotate(0, 0, -90);
                    }
                    break;
                case LabTileType.Wall_End:
                    // For end pieces the first matching neighbour wins, checked left, then top,
                    // then right. With only a wall below, the piece is not rotated.
                    if (leftSideWall) // L
                    {
                        tile.transform.Rotate(0, 0, -90);
                    }
                    else if (topSideWall) // T
                    {
                        tile.transform.Rotate(0, 0, 180);
                    }
                    else if (rightSideWall) // R
                    {
                        tile.transform.Rotate(0, 0, 90);
                    }
                    break;
                case LabTileType.Wall_ThreeWay:
                    // A three-way piece is turned toward its one open side, checked right, then
                    // bottom, then left. If only the top is open, it stays unrotated.
                    if (!rightSideWall)
                    {
                        tile.transform.Rotate(0, 0, -90);
                    }
                    else if (!bottomSideWall)
                    {
                        tile.transform.Rotate(0, 0, 180);
                    }
                    else if (!leftSideWall)
                    {
                        tile.transform.Rotate(0, 0, 90);
                    }
                    break;
                case LabTileType.Wall_FourWay:
                    break;

            }
        }

        private void SetupDorvarel()
        {
            if (_dorvarel == null || _dorvarelGoal == null)
            {
                Init();
            }

            _dorvarel.transform.position = GetGridPosition(_currentLevel.DorvarelStartPosition);
            _dorvarel.transform.localScale = Vector3.one * _entityScaleFactor;
            _dorvarelGoal.transform.localScale = Vector3.one * _entityScaleFactor;
            // Resets the path to a single point, so no path from the previous level is left
            // showing.
            _dorvarel.GetComponent<LineRenderer>().positionCount = 1;
            _dorvarelGoal.transform.position = GetGridPosition(_currentLevel.DorvarelGoalPosition);
        }

        private void SetupEnemies()
        {
            if (_enemies == null || _enemyMapping == null)
            {
                Init();
            }

            // Grows the pool up to the level's enemy count. Surplus objects are hidden by the
            // branch below.
            if (_enemies.Count < _currentLevel.EnemyBehaviors.Length)
            {
                for (int i = _enemies.Count; i < _currentLevel.EnemyBehaviors.Length; i += 1)
                {
                    _enemies.Add(Instantiate(_enemyVisualPrefab, _labGrid.transform.parent));
                }
            }
            else if (_enemies.Count > _currentLevel.EnemyBehaviors.Length)
            {
                for (int i = _enemies.Count - 1; i >= _currentLevel.EnemyBehaviors.Length; i -= 1)
                {
                    _enemies[i].SetActive(false);
                }
            }

            // Cleared so that definitions from an earlier level do not stay linked to reused
            // objects.
            _enemyMapping.Clear();

            for (int i = 0; i < _currentLevel.EnemyBehaviors.Length; i += 1)
            {
                if (_enemies[i] == null) // Will be the case by changing scenes (at least in editor)
                {
                    _enemies[i] = Instantiate(_enemyVisualPrefab, _labGrid.transform.parent);
                }
                // Enemies cycle through the six offsets, so enemy index 6 reuses offset 0 and
                // index 7 reuses offset 1.
                _currentEnemyLineRendererOffsetIdx = i % _enemyLineRendererOffsetPercent.Length;
                SetupEnemy(_enemies[i], _currentLevel.EnemyBehaviors[i]);
                // Dictionary.Add throws if EnemyBehaviors lists the same definition twice, because
                // both entries would use one key.
                _enemyMapping.Add(_currentLevel.EnemyBehaviors[i], _enemies[i]);
            }
        }

        private void SetupEnemy(GameObject enemy, LabEnemyBehaviorDefinition enemyBehavior)
        {
            // Reactivates pooled objects that an earlier level hid.
            enemy.SetActive(true);

            Vector3 startPosition = GetGridPosition(enemyBehavior.StartPosition);
            enemy.transform.position = startPosition;
            enemy.transform.localScale = Vector3.one * _entityScaleFactor;
            LineRenderer enemyPathRenderer = enemy.GetComponent<LineRenderer>();


            // Patrol enemies get a closed line back to their start tile. Other behaviour types get
            // an open path.
            UpdateLineRenderer(enemyPathRenderer, enemyBehavior.StartPosition, enemyBehavior.MovementOffsets, enemyBehavior.BehaviorType == LabEnemyBehaviorType.Patrol);
        }

        private void Init()
        {
            // Setup GridLayout			
            _labGrid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            // Children are laid out row by row from the top left with no gaps, which GetTileIdx
            // and GetGridCoordinates rely on.
            _labGrid.startCorner = GridLayoutGroup.Corner.UpperLeft;
            _labGrid.startAxis = GridLayoutGroup.Axis.Horizontal;
            _labGrid.spacing = Vector2.zero;

            if (_dorvarel == null)
            {
                // Entities are parented to the grid's parent, not the grid itself, so the layout
                // group does not treat them as cells and move them.
                _dorvarel = Instantiate(_dorvarelVisualPrefab, _labGrid.transform.parent);
            }
            if (_dorvarelGoal == null)
            {
                _dorvarelGoal = Instantiate(_dorvarelGoalPrefab, _labGrid.transform.parent);
            }
            if (_enemies == null)
            {
                _enemies = new List<GameObject>();
            }
            if (_enemyMapping == null)
            {
                _enemyMapping = new Dictionary<LabEnemyBehaviorDefinition, GameObject>();
            }
            if (_crashObject == null)
            {
                _crashObject = Instantiate(_crashPrefab, _labGrid.transform.parent);
                _crashObject.SetActive(false);
            }
            if (_blockedObject == null)
            {
                _blockedObject = Instantiate(_blockedPrefab, _labGrid.transform.parent);
                _blockedObject.SetActive(false);
            }
        }
        #endregion
        #region Helper Methods
        private int GetTileIdx(Vector2Int gridCoordinates)
        {
            // Row-major index with x as the column and y as the row. For example, (2,3) in a
            // 10-column grid is child 32.
            return gridCoordinates.x + _currentLevel.LabTiles.ColCount * gridCoordinates.y;
        }

        private float GetGridSizeInWorldSpace()
        {
            // World distance between the first two cells, which is one cell step because the cells
            // are square. At least two tile children are needed.
            return Vector3Extension.Distance(_labGrid.transform.GetChild(0).position, _labGrid.transform.GetChild(1).position);
        }

        private Vector3 GetGridPosition(Vector2Int gridCoordinates)
        {
            int gridTileIdx = GetTileIdx(gridCoordinates);
            // Returns the tile's world position. Entities are moved in world space because they
            // are not children of the grid.
            return _labGrid.transform.GetChild(gridTileIdx).position;
        }

        private Vector2Int GetGridCoordinates(Vector3 position)
        {
            Vector3 gridStart = _labGrid.transform.GetChild(0).localPosition;

            // Measures absolute distances from the first cell's local position, so both axes count
            // up from zero to the right and downward. For example, 2.6 cells away rounds to 3.
            return new Vector2Int(Mathf.RoundToInt(Mathf.Abs(position.x - gridStart.x) / GridSize), Mathf.RoundToInt(Mathf.Abs(position.y - gridStart.y) / GridSize));
        }

        private void UpdateLineRenderer(LineRenderer line, Vector2Int startPosition, IEnumerable<Vector2Int> offsets, bool loop, bool dorvarelLine = false)
        {
            // Builds the polyline by walking the relative offsets from the start tile, adding one
            // point per step.
            List<Vector3> positions = new List<Vector3>();

            Vector3 offset;
            if (dorvarelLine)
            {
                offset = Vector3.zero;
            }
            else
            {
                // Diagonal shift by a share of one cell. With 50-unit cells and -0.25, every point
                // moves 12.5 units left and down, which keeps overlapping enemy lines apart.
                offset = new Vector3(1.0f, 1.0f, 0.0f);
                offset *= GetGridSizeInWorldSpace() * _enemyLineRendererOffsetPercent[_currentEnemyLineRendererOffsetIdx];
            }

            Vector3 lineStart = GetGridPosition(startPosition) + offset;
            positions.Add(lineStart);

            Vector2Int currentPosition = startPosition;

            float textureScale = 0;

            foreach (Vector2Int movement in offsets)
            {
                currentPosition += movement;
                positions.Add(GetGridPosition(currentPosition) + offset);
                // Adds up the step lengths in tiles. For example, a step of (3,0) adds 3.
                textureScale += movement.magnitude;
            }

            // The closing segment back to the start is not counted in the texture scale.
            if (loop)
            {
                positions.Add(lineStart);
            }

            Vector3[] linePositions = positions.ToArray();
            line.positionCount = linePositions.Length;
            line.SetPositions(linePositions);
            // Length of the model's path as we want it to be repeated often for a dashed look
            line.textureScale = textureScale * Vector2.right;
        }
        #endregion
        #region LevelDesign
        public void SaveCurrentLayout()
        {
            // NOTE:: We save the grid first but then only use it to define the new walkability and weight.
            if (_currentLevel == null)
            {
                Debug.LogError("Cannot save current layout because _currentLevel is null.");
                return;
            }

            if (_currentLevel.LabTiles == null)
            {
                Debug.LogError("Cannot save current layout because _currentLevel.LabTiles is null.");
                return;
            }

            // Counts active children up to the first hidden one. FillGrid hides only trailing
            // children, so this count is the number of tiles in use.
            int tileCount = 0;
            foreach (Transform tile in _labGrid.transform)
            {
                if (!tile.gameObject.activeInHierarchy)
                {
                    break;
                }
                tileCount += 1;
            }

            // Divides the tile count by the layout's row constraint, which gives the tiles per
            // row. For example, 50 tiles over 5 rows gives 10.
            int colCount = tileCount / _labGrid.constraintCount;

            // One inner array per grid row, each as long as the per-row count computed above.
            LabTileType[][] newLabGrid = new LabTileType[_labGrid.constraintCount][];
            int currentRow = 0;
            int currentCol = 0;
            for (int i = 0; i < tileCount; i += 1)
            {
                // Starts a new row array at every wrap. After colCount entries, the column goes
                // back to zero and the row advances.
                if (currentCol == 0)
                {
                    newLabGrid[currentRow] = new LabTileType[colCount];
                }

                // The type is recovered from the displayed sprite, so sprite changes made in the
                // editor are saved. Tile rotation is not stored.
                newLabGrid[currentRow][currentCol] = _tileVisuals.GetTileTypeFromSprite(_labGrid.transform.GetChild(i).GetComponent<Image>().sprite);

                currentCol += 1;
                if (currentCol == colCount)
                {
                    currentCol = 0;
                    currentRow += 1;
                }
            }

            _currentLevel.LabTiles.SetLabFromArray(newLabGrid);
        }

        public void Clear()
        {
            // Iterates backwards, so removing a child does not shift the indices still to visit.
            for (int i = _labGrid.transform.childCount - 1; i >= 0; i -= 1)
            {
                DestroyImmediate(_labGrid.transform.GetChild(i).gameObject);
            }

            // DestroyImmediate also works in edit mode. Afterwards these references compare equal
            // to null, so Init recreates the objects on the next setup.
            DestroyImmediate(_dorvarel);
            DestroyImmediate(_dorvarelGoal);
            DestroyImmediate(_crashObject);
            DestroyImmediate(_blockedObject);
            foreach (GameObject enemy in _enemies)
            {
                if (enemy != null)
                {
                    DestroyImmediate(enemy);
                }
            }

            // The list is emptied so that SetupEnemies rebuilds the pool instead of reusing
            // destroyed entries.
            _enemies.Clear();
        }
        #endregion
    }
}
