/*
 * Flips every listed BasicCondition at once; each flip raises that condition's change event.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.Conditions
{
    public class ConditionsToggle : MonoBehaviour
    {
        [SerializeField] BasicCondition[] _conditions;

        public void ToggleConditions()
        {
            foreach (BasicCondition condition in _conditions)
            {
                condition.ToggleState();
            }
        }
    }
}
