/*
 * Pairs a condition name with a wanted true or false state, editable in the inspector.
 */
using SYNEDOR.Dorvarel.Conditions;



using UnityEngine;

using UnityEngine.Events;





namespace SYNEDOR.Dorvarel.Quest
{
    [System.Serializable]
    public struct QuestConditionContainer
    {
        public string ConditionName;
        public bool State;
    }
}
