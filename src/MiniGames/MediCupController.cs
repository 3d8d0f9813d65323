/*
 * Moves a pill cup sideways under the mouse and collects pills that fall into it. While control is
 * active and the left button is held, a ray from the main camera hits the movement-plane layer and
 * sets only the cup's x position. Each entering pill is added once and announced through the
 * static event, and ClearPills returns every Pill found on the cup's direct children.
 */
using System;
using System.Collections.Generic;
using SYNEDOR.Dorvarel.Utility;
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [RequireComponent(typeof(Collider))]
    public class MediCupController : MonoBehaviour
    {
        /// <summary>
        /// Called when a pill is collided with by the medi cup.
        /// </summary>
        public static event Action<PillType> OnPillCollected = (_) => { };

        [SerializeField]
        private LayerMask _cupMovementPlaneLayer;

        private bool _isControlActive;

        // Update is called once per frame
        void Update()
        {
            if (!_isControlActive)
            {
                return;
            }

            MoveCup();
        }

        private void OnTriggerEnter(Collider other)
        {
            // Searches the collider's parents too, so a pill whose collider is on a child object
            // is still found. The InCup check stops a pill from being counted twice.
            Pill pill = other.GetComponentInParent<Pill>();
            if (pill != null && !pill.InCup)
            {
                pill.AddPillToCup(transform);
                OnPillCollected(pill.Type);
            }
        }

        public void ActivateControl()
        {
            _isControlActive = true;
        }

        public void DeactivateControl()
        {
            _isControlActive = false;
        }

        public void ClearPills()
        {
            // All pills are gathered first, so the cup's children are not enumerated while pills
            // are being returned.
            List<Pill> pills = new List<Pill>();
            foreach (Transform child in transform)
            {
                if (child.TryGetComponent(out Pill pill))
                {
                    pills.Add(pill);
                }
            }

            foreach (Pill pill in pills)
            {
                pill.ReturnPill();
            }
        }

        private void MoveCup()
        {
            if (!Input.GetMouseButton(0))
            {
                return;
            }

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // If the ray misses the plane, the cup stays where it is.
            if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, _cupMovementPlaneLayer))
            {
                transform.position = transform.position.With(x: hit.point.x);
            }
        }
    }
}
