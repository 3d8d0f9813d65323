/*
 * Plays Dorvarel's right-hand grab trigger and shows the cup object held in hand when a finished
 * game is closed.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    public class MediMiniGameDorvarelController : MonoBehaviour
    {
        [SerializeField] private Animator _dorvarelAnimator;
        [SerializeField] private GameObject _mediCupinHand;

        public void ActivateDorvarelCup()
        {
            _dorvarelAnimator.SetTrigger("grabRight");
            _mediCupinHand.SetActive(true);
        }
    }
}
