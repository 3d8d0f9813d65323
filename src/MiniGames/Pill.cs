/*
 * A pooled falling pill that shows one of three size meshes, is launched by a PillSpawner and
 * reports back to it when caught or removed. While falling it watches its own speed and nudges
 * itself if it stays nearly still. In a cup it is parented to the cup with constraints lifted, and
 * ReturnPill restores both before handing the pill back. Equality is by size and object name,
 * which decides membership in the spawner's hash sets.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [RequireComponent(typeof(Rigidbody))]
    public class Pill : MonoBehaviour
    {
        [SerializeField]
        private PillType _type;
        [SerializeField]
        private GameObject _smallPill;
        [SerializeField]
        private GameObject _mediumPill;
        [SerializeField]
        private GameObject _largePill;

        private Rigidbody _rigidbody;
        /// <summary>
        /// Captured from the prefab in Awake and restored when the pill leaves the cup.
        /// </summary>
        private RigidbodyConstraints _baseConstraints;

        private PillSpawner _owner;

        /// <summary>
        /// _inCup marks pills parented to a cup. _activeInGame limits the stuck check to falling
        /// pills, so the check stops once a pill is caught or disabled.
        /// </summary>
        private bool _inCup;
        private bool _activeInGame;

        private int _stuckFrameCount;

        public PillType Type => _type;

        public bool InCup => _inCup;

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
            _baseConstraints = _rigidbody.constraints;
        }

        private void Update()
        {
            if (!_activeInGame)
            {
                return;
            }

            // Unstuck pill if he stops inside or something
            if (_rigidbody.velocity.magnitude < Physics.sleepThreshold * 0.9f)
            {
                _stuckFrameCount++;

                if (_stuckFrameCount > 30)
                {
                    Debug.Log("Unstucking pill " + name);
                    // A tiny velocity change to the left; VelocityChange applies it regardless of
                    // mass.
                    _rigidbody.AddForce(0.001f * Vector3.left, ForceMode.VelocityChange);
                }
            }
            else
            {
                _stuckFrameCount = 0;
            }
        }

        public void Enable(PillType type, Transform spawnPoint, PillSpawner owner)
        {
            _type = type;
            SetupPill();

            transform.SetPositionAndRotation(spawnPoint.position, spawnPoint.rotation);
            _owner = owner;

            gameObject.SetActive(true);

            _rigidbody.WakeUp();
            _activeInGame = true;

            _stuckFrameCount = 0;
        }

        public void Disable()
        {
            // Zeroing the velocity before sleeping keeps a reused pill from carrying speed into
            // its next spawn.
            _rigidbody.velocity = Vector3.zero;
            _rigidbody.Sleep();

            gameObject.SetActive(false);

            _activeInGame = false;
        }

        public void AddPillToCup(Transform cupTransform)
        {
            _inCup = true;
            _rigidbody.constraints = RigidbodyConstraints.None;
            transform.SetParent(cupTransform);

            // _owner is only set by Enable, so this relies on the pill having been launched by a
            // spawner.
            _owner.AddPillToCup(this);

            _activeInGame = false;
        }

        public void ReturnPill()
        {
            if (_inCup)
            {
                _rigidbody.constraints = _baseConstraints;
                transform.SetParent(null);

                _inCup = false;
            }

            // A pill never launched by a spawner has no owner and is left as it is instead of
            // being pooled.
            if (_owner != null)
            {
                _owner.ReturnPill(this);
            }
        }

        private void SetupPill()
        {
            switch (_type)
            {
                case PillType.Small:
                    _smallPill.SetActive(true);
                    _mediumPill.SetActive(false);
                    _largePill.SetActive(false);
                    break;
                case PillType.Medium:
                    _smallPill.SetActive(false);
                    _mediumPill.SetActive(true);
                    _largePill.SetActive(false);
                    break;
                case PillType.Large:
                    _smallPill.SetActive(false);
                    _mediumPill.SetActive(false);
                    _largePill.SetActive(true);
                    break;
                default:
                    break;
            }
        }

        public override bool Equals(object other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other is not Pill pillOther)
            {
                return false;
            }

            return Type == pillOther.Type && gameObject.name.Equals(pillOther.gameObject.name);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(gameObject.name);
        }
    }
}
