/*
 * A trigger volume that sends any pill entering it, found on the collider or its parents, back to
 * its spawner pool.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [RequireComponent(typeof(Collider))]
    public class PillDestroyer : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            Pill pill = other.GetComponentInParent<Pill>();
            if (pill != null)
            {
                pill.ReturnPill();
            }
        }
    }
}
