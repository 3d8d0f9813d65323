/*
 * Pairs a condition name with a wanted true or false state, editable in the inspector.
 */
namespace SYNEDOR.Dorvarel.Quest
{
    [System.Serializable]
    public struct QuestConditionContainer
    {
        public string ConditionName;
        public bool State;
    }
}
