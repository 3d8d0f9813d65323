/*
 * Moves the view into and out of the mini-game by raising a Cinemachine virtual camera's priority
 * and swapping two sets of scene objects. EndMediMiniGame reverses StartMediMiniGame.
 */
using Cinemachine;
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    public class MediMiniGameUIController : MonoBehaviour
    {
        [SerializeField] private GameObject[] _disabledDuringPlay;
        [SerializeField] private GameObject[] _enabledDuringPlay;
        [SerializeField] private CinemachineVirtualCamera _minigameCamera;

        [SerializeField]
        private int _cameraPriorityDuringPlay = 200;

        private int _defaultCameraPriority;

        public void StartMediMiniGame()
        {
            // End restores whatever priority Start saved here; if End runs without an earlier
            // Start, the field's initial 0 is applied.
            _defaultCameraPriority = _minigameCamera.Priority;
            _minigameCamera.Priority = _cameraPriorityDuringPlay;

            foreach (var gameObject in _disabledDuringPlay)
            {
                gameObject.SetActive(false);
            }

            foreach (var gameObject in _enabledDuringPlay)
            {
                gameObject.SetActive(true);
            }
        }

        public void EndMediMiniGame()
        {
            _minigameCamera.Priority = _defaultCameraPriority;

            foreach (var gameObject in _disabledDuringPlay)
            {
                gameObject.SetActive(true);
            }

            foreach (var gameObject in _enabledDuringPlay)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
