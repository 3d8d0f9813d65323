/*
 * Holds named boolean quest conditions in one static dictionary shared by the whole program. Every
 * registration or change is announced through OnQuestConditionChanged. A condition must be
 * registered before it can be updated. The container overloads read only the container's name and,
 * unless a value is passed, its State. Values stay for the life of the program until UnregisterAll
 * clears them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Quest
{
    public static class QuestConditionManager
    {
        public static event Action<string, bool> OnQuestConditionChanged;

        private static readonly Dictionary<string, bool> _conditions = new();

        public static void RegisterCondition(ref QuestConditionContainer conditionContainer)
        {
            RegisterCondition(conditionContainer.ConditionName, conditionContainer.State);
        }

        public static void RegisterCondition(ref QuestConditionContainer conditionContainer, bool initialState)
        {
            RegisterCondition(conditionContainer.ConditionName, initialState);
        }

        public static void RegisterCondition(string conditionName, bool initialState)
        {
            // Registering again with the same value is accepted and raises the event again.
            // Registering with a different value logs a warning and keeps the stored value.
            if (_conditions.TryGetValue(conditionName, out bool oldValue) && oldValue != initialState)
            {
                Debug.LogWarning($"QuestCondition with id {conditionName} is already registered with different initial states.");
                return;
            }

            _conditions[conditionName] = initialState;
            // Registration raises the change event too, so listeners learn the initial value.
            OnQuestConditionChanged?.Invoke(conditionName, initialState);
        }

        /// <summary>
        /// Returns the state that holds after the call. That is the container's State when the
        /// condition is newly added; otherwise it is the stored value, which may differ from the
        /// container's.
        /// </summary>
        public static bool RegisterConditionIfNew(ref QuestConditionContainer conditionContainer)
        {
            if (!_conditions.ContainsKey(conditionContainer.ConditionName))
            {
                RegisterCondition(ref conditionContainer);
                return conditionContainer.State;
            }
            else
            {
                return _conditions[conditionContainer.ConditionName];
            }
        }

        public static void UpdateCondition(ref QuestConditionContainer conditionContainer)
        {
            UpdateCondition(conditionContainer.ConditionName, conditionContainer.State);
        }

        public static void UpdateCondition(ref QuestConditionContainer conditionContainer, bool newState)
        {
            UpdateCondition(conditionContainer.ConditionName, newState);
        }

        public static void UpdateCondition(string conditionName, bool newState)
        {
            // Unknown names are not added here; they only log an error.
            if (!_conditions.ContainsKey(conditionName))
            {
                Debug.LogError($"Trying to update unregisterd QuestCondition with id {conditionName}!");
                return;
            }
            // Setting a condition to the value it already has logs a warning and raises no event.
            if (_conditions[conditionName] != newState)
            {
                _conditions[conditionName] = newState;
                OnQuestConditionChanged?.Invoke(conditionName, newState);
            }
            else
            {
                Debug.LogWarning($"QuestCondition with id {conditionName} is already set to {newState}");
            }
        }

        public static bool? IsConditionMet(ref QuestConditionContainer conditionContainer)
        {
            return IsConditionMet(conditionContainer.ConditionName, conditionContainer.State);
        }

        public static bool? IsConditionMet(ref QuestConditionContainer conditionContainer, bool targetState)
        {
            return IsConditionMet(conditionContainer.ConditionName, targetState);
        }

        /// <summary>
        /// Returns null for an unregistered name; otherwise it returns whether the stored value
        /// equals targetState. For example, a stored false with a target of false gives true.
        /// </summary>
        public static bool? IsConditionMet(string conditionName, bool targetState)
        {
            return _conditions.ContainsKey(conditionName) ? _conditions[conditionName] == targetState : null;
        }

        public static void UnregisterAll()
        {
            // Clears the stored values only; subscribers to OnQuestConditionChanged stay attached
            // and are not notified.
            _conditions.Clear();
        }
    }
}
