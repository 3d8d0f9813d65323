/*
 * Plays a rock-paper-scissors hand gesture on the attached Animator. AnimateRPS sets the chosen
 * answer's bool and fires the selection trigger, and ResetRPSAnimation clears all three bools
 * before firing reset. AnimationCompleted forwards to OnAnimationCompleted.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [RequireComponent(typeof(Animator))]
    public class RPSAnimationController : MonoBehaviour
    {
        /// <summary>
        /// The empty initial handler lets Invoke run even with no subscribers.
        /// </summary>
        public event System.Action OnAnimationCompleted = () => { };

        private const string c_rpsSelection = "rpsSelection";
        private const string c_rock = "rock";
        private const string c_paper = "paper";
        private const string c_scissors = "scissors";
        private const string c_reset = "reset";

        private Animator _animator;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void AnimateRPS(RPSAnswer answer)
        {
            // Bools from an earlier answer stay set until ResetRPSAnimation, so a reset is needed
            // between rounds for only one of them to be true.
            SetAnimationForAnswer(answer);
            _animator.SetTrigger(c_rpsSelection);
        }

        public void ResetRPSAnimation()
        {
            _animator.SetBool(c_rock, false);
            _animator.SetBool(c_paper, false);
            _animator.SetBool(c_scissors, false);
            _animator.SetTrigger(c_reset);
        }

        public void AnimationCompleted()
        {
            OnAnimationCompleted.Invoke();
        }

        private void SetAnimationForAnswer(RPSAnswer answer)
        {
            switch (answer)
            {
                case RPSAnswer.Rock:
                    _animator.SetBool(c_rock, true);
                    break;
                case RPSAnswer.Paper:
                    _animator.SetBool(c_paper, true);
                    break;
                case RPSAnswer.Scissors:
                    _animator.SetBool(c_scissors, true);
                    break;
                default:
                    break;
            }
        }
    }
}
