/*
 * Keeps a single physics copy of a prefab: the first Spawn instantiates it at this transform, and
 * later calls stop it and move it back.
 */
using SYNEDOR.Dorvarel.Utility;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Experimental
{
    public class PrefabSpawner : MonoBehaviour
    {
        [SerializeField] private GameObject _prefab;
        [SerializeField, Range(-0.3f, 0.3f)] float _yOffset;
        private Rigidbody _spawnedObject;

        public void Spawn()
        {
            if (_spawnedObject == null)
            {
                var spawned = Instantiate(_prefab, transform.position.Add(y: _yOffset), transform.rotation);
                _spawnedObject = spawned.GetComponent<Rigidbody>();
            }
            else
            {
                // Velocity is cleared so the reused body does not keep moving; it is placed with
                // identity rotation, not this transform's rotation.
                _spawnedObject.velocity = Vector3.zero;
                _spawnedObject.Move(transform.position.Add(y: _yOffset), Quaternion.identity);
            }
        }
    }
}
