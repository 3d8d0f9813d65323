/*
 * Passes walking on and off to the Animator's "walking" bool, so the Animator controller needs a
 * bool parameter with exactly that name.
 */
using SYNEDOR.Dorvarel.Navigation;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Animation
{
    [RequireComponent(typeof(Animator))]
    public class MaxAnimationController : PlayerMoveActionController
    {
        private Animator _animator;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public override void SetWalk(bool walking)
        {
            _animator.SetBool("walking", walking);
        }
    }
}
