/*
 * Pools pill instances. SpawnPill reuses a returned pill from a stack or instantiates a new one.
 * Three collections track whether each pill is falling, in a cup or idle, and ReturnPill,
 * AddPillToCup and CleanupPills move pills between them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    public class PillSpawner : MonoBehaviour
    {
        [SerializeField] private Pill _pillPrefab;

        private Stack<Pill> _inactivePills;
        private HashSet<Pill> _activePills;
        private HashSet<Pill> _cupPills;

        private void Awake()
        {
            _inactivePills = new Stack<Pill>();
            _activePills = new HashSet<Pill>();
            _cupPills = new HashSet<Pill>();
        }

        public void SpawnPill(PillType type, Transform spawnPoint)
        {
            Pill pill;
            if (_inactivePills.Count == 0)
            {
                pill = Instantiate(_pillPrefab);
                pill.gameObject.name = $"Spawned Pill {_activePills.Count + _cupPills.Count}";
            }
            else
            {
                pill = _inactivePills.Pop();
            }

            pill.Enable(type, spawnPoint, this);

            _activePills.Add(pill);
        }

        public void ReturnPill(Pill pill)
        {
            pill.Disable();

            if (!_activePills.Contains(pill) && !_cupPills.Contains(pill))
            {
                Debug.LogWarning("Trying to return unknown pill.");
                return;
            }

            // Pushed back for reuse, then removed from the falling set if it is there, otherwise
            // from the cup set.
            _inactivePills.Push(pill);

            if (_activePills.Contains(pill))
            {
                _activePills.Remove(pill);
            }
            else
            {
                _cupPills.Remove(pill);
            }
        }

        public void AddPillToCup(Pill pill)
        {
            _activePills.Remove(pill);
            _cupPills.Add(pill);
        }

        /// <summary>
        /// With the flag true, cup pills are also returned; the set is copied first because each
        /// return removes its pill from it.
        /// </summary>
        public void CleanupPills(bool activeOnly = false)
        {
            if (activeOnly)
            {
                foreach (var pill in new List<Pill>(_cupPills))
                {
                    pill.ReturnPill();
                }
            }

            // Falling pills are disabled and stacked directly and the set is cleared afterwards,
            // so it is not modified while it is being iterated.
            foreach (Pill pill in _activePills)
            {
                pill.Disable();
                _inactivePills.Push(pill);
            }

            _activePills.Clear();
        }
    }
}
