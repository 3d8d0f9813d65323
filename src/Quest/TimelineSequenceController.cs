/*
 * Plays a branching cutscene built as a tree of SequenceTree nodes, each a PlayableDirector with
 * optional choices leading to child nodes. StartSequence plays the root. FinishSequence either
 * shows one QuestUIController button per choice or, at a leaf, ends the cutscene and sets
 * _sequenceCompletedDecision to true. SelectDecision plays the chosen child.
 */
using System;
using SYNEDOR.Dorvarel.Conditions;
using SYNEDOR.Dorvarel.UI;
using UnityEngine;
using UnityEngine.Playables;

namespace SYNEDOR.Dorvarel.Quest
{
    public class TimelineSequenceController : MonoBehaviour
    {
        [SerializeField] private SequenceTree _sequence;
        private SequenceTree _currentSequence;

        [SerializeField] private BasicCondition _sequenceCompletedDecision;

        public static Action<bool> OnActiveStateChanged;

        private void Start()
        {
            // Reset at start, so the completion condition turns true only after a leaf is reached.
            _sequenceCompletedDecision.SetState(false);
        }

        public void StartSequence()
        {
            _currentSequence = _sequence;
            StartSubsequence();
            OnActiveStateChanged?.Invoke(true);
        }

        public void FinishSequence()
        {
            if (_currentSequence.Choices == null || _currentSequence.Choices.Length == 0)
            {
                OnActiveStateChanged?.Invoke(false);
                _sequenceCompletedDecision.SetState(true);
            }
            else
            {
                for (int i = 0; i < _currentSequence.Choices.Length; i++)
                {
                    // The index given to each button matches the index SelectDecision expects for
                    // that choice.
                    QuestUIController.Instance.DisplayButton(i, _currentSequence.Choices[i].ButtonText, this);
                }
            }
        }

        public void SelectDecision(int idx)
        {
            // An index outside the current node's choices is rejected, leaving the node and the
            // buttons unchanged.
            if (idx < 0 || idx >= _currentSequence.Choices.Length)
            {
                Debug.LogError($"Decision index out of range: {idx} for length {_currentSequence.Choices.Length}");
                return;
            }
            _currentSequence = _currentSequence.Choices[idx].NextTreeNode;
            StartSubsequence();
        }

        private void StartSubsequence()
        {
            // Stop comes before Play, so a director that is already playing restarts from the
            // beginning.
            _currentSequence.Sequence.Stop();
            _currentSequence.Sequence.Play();
            QuestUIController.Instance.DisableAllButtons();
        }

        [Serializable]
        private struct Choice
        {
            public TextContainer ButtonText;
            public SequenceTree NextTreeNode;
        }

        /// <summary>
        /// Nodes are structs, so _currentSequence holds a copy of the node being played.
        /// </summary>
        [Serializable]
        private struct SequenceTree
        {
            public PlayableDirector Sequence;
            public TextContainer DecisionQuestion;
            public Choice[] Choices;
        }
    }
}
