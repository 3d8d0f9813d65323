/*
 * Base type for condition assets: a current true/false state, a check against a wanted state, and
 * a change event.
 */
using System;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Conditions
{
    public abstract class Condition : ScriptableObject
    {
        public abstract event Action<bool> OnConditionChanged;
        public abstract bool GetState();
        public abstract bool HasState(bool targetState);

        [Tooltip("Descirption only for programmer and designer")]
        [SerializeField] private string _description = "";
    }
}
