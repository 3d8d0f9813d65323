/*
 * Describes one lab enemy as an asset: its start cell, its speed, a list of relative step offsets
 * and the behavior type that decides what happens after the last offset. Equality and the hash use
 * only StartPosition, so two definitions with the same start cell count as the same dictionary
 * key.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [CreateAssetMenu(fileName = "newLabEnemyBehaviorDefinition", menuName = "Dorvarel/LabEnemyBehaviorDefinition")]
    public class LabEnemyBehaviorDefinition : ScriptableObject
    {
        [SerializeField]
        public Vector2Int StartPosition;

        [SerializeField]
        [Range(0.1f, 3f)]
        public float MovementSpeed = 1.0f;

        [SerializeField]
        public Vector2Int[] MovementOffsets;

        [SerializeField]
        public LabEnemyBehaviorType BehaviorType;


        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }
            var otherDef = other as LabEnemyBehaviorDefinition;
            if (otherDef is null)
            {
                return false;
            }
            // Speed, offsets and behavior are ignored when comparing.
            return StartPosition.Equals(otherDef.StartPosition);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(StartPosition);
        }
    }
}
