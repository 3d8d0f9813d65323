/*
 * Lets a level designer change one tile of the lab grid, either by cycling its sprite through
 * every tile type in enum order or by rotating it 90 degrees. The current index is read lazily
 * from the sprite already shown, so cycling continues from the tile's present type.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [RequireComponent(typeof(Image))]
    public class LabTileEditorHelper : MonoBehaviour
    {
        [SerializeField]
        private LabTileVisualDefinitions _visuals;

        private Image _image;
        private int _currentIdx;

        private void Init()
        {
            _image = GetComponent<Image>();
            if (_image.sprite != null)
            {
                // Casting the tile type to int relies on the enum values doubling as cycle
                // positions.
                _currentIdx = (int)_visuals.GetTileTypeFromSprite(_image.sprite);
            }
            else
            {
                // Nearly always a wall type... (except for the SaveTest in editor mode...)
                _currentIdx = 0;
            }
        }

        public void Rotate()
        {
            transform.Rotate(0f, 0f, 90f);
        }

        public void SetImage(LabTileType type)
        {
            if (_image == null)
            {
                Init();
            }
            _image.sprite = _visuals.GetSprite(type);
            _currentIdx = (int)type;
        }

        public void CycleImage()
        {
            if (_image == null)
            {
                Init();
            }
            _currentIdx += 1;
            // Wraps to zero after the last enum value, assuming the values run consecutively from
            // zero.
            if (_currentIdx >= System.Enum.GetValues(typeof(LabTileType)).Length)
            {
                _currentIdx = 0;
            }

            _image.sprite = _visuals.GetSprite((LabTileType)_currentIdx);
        }
    }
}
