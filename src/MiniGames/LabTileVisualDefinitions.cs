/*
 * An asset that maps lab tile types to one or more sprites, in both directions. The serialized
 * list is grouped into a lookup on first use. GetSprite picks a random variant for a type, and
 * GetTileTypeFromSprite searches all variants to recover the type, which lets the level editor
 * save a layout read from the displayed sprites.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [CreateAssetMenu(fileName = "newLabTileVisualDefinitions", menuName = "Dorvarel/LabTileVisualDefinitions")]
    public class LabTileVisualDefinitions : ScriptableObject
    {
        /// <summary>
        /// Contains information for a single visual tile type mapping.
        /// </summary>
        [System.Serializable]
        private class TileDef
        {
            /// <summary>
            /// The tile type.
            /// </summary>
            public LabTileType Type;
            /// <summary>
            /// The sprite representing the tile type.
            /// </summary>
            public Sprite Sprite;
        }

        /// <summary>
        /// The definitions of all tile types and their sprites.
        /// </summary>
        [SerializeField]
        private TileDef[] _tiles;
        /// <summary>
        /// The sprite returned by <see cref="GetSprite(LabTileType)"/> when no sprite is defined for a tile type.
        /// </summary>
        [SerializeField]
        private Sprite _fallbackSprite;

        /// <summary>
        /// Internal mapping for quick access to sprite types.
        /// </summary>
        private Dictionary<LabTileType, List<Sprite>> _sprites;

        /// <summary>
        /// Initializes internal data structures.
        /// </summary>
        private void Init()
        {
            // Built once, lazily. A type may appear several times in _tiles, and each entry adds
            // one more variant. Changes to _tiles after the first lookup are not picked up.
            _sprites = new Dictionary<LabTileType, List<Sprite>>();

            foreach (TileDef tile in _tiles)
            {
                if (!_sprites.ContainsKey(tile.Type))
                {
                    _sprites.Add(tile.Type, new List<Sprite>());
                }
                _sprites[tile.Type].Add(tile.Sprite);
            }
        }

        /// <summary>
        /// Returns a sprite corresponding to the given tile type.
        /// </summary>
        /// <param name="tileType">The tile type we want a sprite for.</param>
        /// <returns>A sprite for the given tile type. Falls back to the fallback sprite if not available.</returns>
        public Sprite GetSprite(LabTileType tileType)
        {
            if (_sprites == null)
            {
                Init();
            }

            if (!_sprites.ContainsKey(tileType))
            {
                Debug.LogWarning($"LabTileVisualDefinitions {name} does not contain Sprites for LabTileType {tileType}. Using fallback sprite.");
                return _fallbackSprite;
            }

            // Random.Range with int arguments excludes the upper bound, so any index from 0 to
            // Count - 1 can be chosen. With three variants, that is 0, 1 or 2.
            return _sprites[tileType][Random.Range(0, _sprites[tileType].Count)];
        }

        /// <summary>
        /// Tries to find the tile type corresponding to a given sprite.
        /// </summary>
        /// <param name="sprite">The sprite we want to look for.</param>
        /// <returns>The tile type that the given sprite corresponds to or LabTileType.Floor (default fallback) if not found.</returns>
        public LabTileType GetTileTypeFromSprite(Sprite sprite)
        {
            if (_sprites == null)
            {
                Init();
            }

            // Linear search over every variant. If one sprite is registered under several types,
            // the first match found in enumeration order wins.
            foreach (var keyValue in _sprites)
            {
                foreach (Sprite currentSprite in keyValue.Value)
                {
                    if (sprite == currentSprite)
                    {
                        return keyValue.Key;
                    }
                }
            }

            Debug.LogWarning($"Sprite {sprite.name} is not registered in LabTileVisualDefinitions {name}. Falling back to LabTileType.Floor.");
            // Unknown sprites become Floor, so a saved layout turns unrecognised tiles into
            // walkable floor.
            return LabTileType.Floor;
        }
    }
}
