/*
 * Drives the dispensing machine's three Animators: the power button and the activity light share
 * one on/off state, and the stop button fires a one-shot trigger after that state has been
 * switched off.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    public class MediMasterAnimationController : MonoBehaviour
    {
        [SerializeField] private Animator _IOButtonAnimator;
        [SerializeField] private Animator _stopButtonAnimator;
        [SerializeField] private Animator _activeLightAnimator;

        private const string c_IOIsOn = "isOn";
        private const string c_stopPressed = "stopPressed";

        private const string c_lightIsOn = "isOn";

        public void SetDefaultState()
        {
            IOPressed(false);
        }

        public void IOPressed(bool activate)
        {
            _IOButtonAnimator.SetBool(c_IOIsOn, activate);
            _activeLightAnimator.SetBool(c_lightIsOn, activate);
        }

        public void StopPressed()
        {
            // Stopping always turns the button and the light off before the press animation is
            // triggered.
            IOPressed(false);
            _stopButtonAnimator.SetTrigger(c_stopPressed);
        }
    }
}
