/*
 * Holds one lab level as an asset: its grid, enemies, robot speed, start cell and goal cell.
 * IsPositionValid is the shared rule for a cell, inside the grid and walkable, used by
 * LabLevelController's planning and by OnValidate here. OnValidate warns in the editor when the
 * start, the goal, an enemy's start or any cell an enemy's offsets reach is invalid.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [CreateAssetMenu(fileName = "newLabLevel", menuName = "Dorvarel/LabLevel")]
    public class LabLevelModel : ScriptableObject
    {
        [SerializeField]
        public LabDefinition LabTiles;

        [SerializeField]
        public LabEnemyBehaviorDefinition[] EnemyBehaviors;

        [SerializeField]
        [Range(0.1f, 5f)]
        public float DorvarelSpeed = 1;

        [SerializeField]
        public Vector2Int DorvarelStartPosition;

        [SerializeField]
        public Vector2Int DorvarelGoalPosition;


        private void OnValidate()
        {
            if (LabTiles == null)
            {
                Debug.LogWarning($"{nameof(LabLevelModel)} {name} is missing a {nameof(LabDefinition)}.");
                // Later checks read LabTiles, so they are skipped when it is missing.
                return;
            }

            if (!IsPositionValid(DorvarelStartPosition))
            {
                Debug.LogWarning($"{nameof(LabLevelModel)} {name} has an invalid {nameof(DorvarelStartPosition)}.");
            }
            if (!IsPositionValid(DorvarelGoalPosition))
            {
                Debug.LogWarning($"{nameof(LabLevelModel)} {name} has an invalid {nameof(DorvarelGoalPosition)}.");
            }

            foreach (var enemy in EnemyBehaviors)
            {
                if (enemy == null)
                {
                    Debug.LogWarning($"{nameof(LabLevelModel)} {name} has an empty {nameof(EnemyBehaviors)} slot.");
                    continue;
                }

                if (!IsPositionValid(enemy.StartPosition))
                {
                    Debug.LogWarning($"{nameof(LabEnemyBehaviorDefinition)} {enemy.name} has an invalid {nameof(enemy.StartPosition)} for {nameof(LabLevelModel)} {name}.");
                    continue;
                }

                var position = enemy.StartPosition;
                // Offsets add up from the start cell. Example: start (1, 1) with offsets (1, 0),
                // (0, 2) checks (2, 1) and then (2, 3), and the first invalid cell ends that
                // enemy's check.
                for (int offsetIdx = 0; offsetIdx < enemy.MovementOffsets.Length; offsetIdx++)
                {
                    position += enemy.MovementOffsets[offsetIdx];
                    if (!IsPositionValid(position))
                    {
                        Debug.LogWarning($"{nameof(LabEnemyBehaviorDefinition)} {enemy.name} has an invalid MovementPath for {nameof(LabLevelModel)} {name} starting at index {offsetIdx}.");
                        break;
                    }
                }
            }
        }

        public bool IsPositionValid(Vector2Int position)
        {
            // The && keeps the indexer, which throws outside the grid, from being reached for
            // out-of-range positions.
            return LabTiles.GridCoordinatesValid(position) && LabTiles[position].IsWalkable();
        }
    }
}
