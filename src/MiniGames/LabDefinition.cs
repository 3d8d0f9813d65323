/*
 * Stores a lab grid as a list of serialized rows of tile types, where the row index is y and the
 * column index is x. The indexers check bounds and throw, while GridCoordinatesValid answers the
 * same question without throwing. OnValidate warns in the editor when the grid is empty or its
 * rows differ in length.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    [CreateAssetMenu(fileName = "newLabDefinition", menuName = "Dorvarel/LabDefinition")]
    public class LabDefinition : ScriptableObject
    {
        /// <summary>
        /// Unity does not serialize jagged arrays, so each row is wrapped in its own serializable
        /// class.
        /// </summary>
        [System.Serializable]
        private class LabRow
        {
            public LabTileType[] Row;

            public int Length => Row.Length;

            public LabTileType this[int index]
            {
                get
                {
                    if (index < 0 || index >= Row.Length)
                    {
                        throw new System.IndexOutOfRangeException($"Colom index {index} is out of range [0, {Row.Length - 1}].");
                    }
                    return Row[index];
                }
            }
        }

        [SerializeField]
        private List<LabRow> _rows;


        public int RowCount => _rows.Count;
        
        /// <summary>
        /// Read from the first row only, so it holds only while all rows have equal length, which
        /// OnValidate warns about; it throws when there are no rows.
        /// </summary>
        public int ColCount => _rows[0].Length;


        public LabTileType this[int row, int col]
        {
            get
            {
                if (row < 0 || row >= RowCount)
                {
                    throw new System.IndexOutOfRangeException($"Row index {row} is out of range [0, {RowCount - 1}].");
                }
                if (col < 0 || col >= ColCount)
                {
                    throw new System.IndexOutOfRangeException($"Column index {col} is out of range [0, {ColCount - 1}].");
                }
                return _rows[row][col];
            }
        }

        public LabTileType this[Vector2Int position]
        {
            get
            {
                // x is the column and y is the row: (2, 1) reads row 1, column 2.
                return this[position.y, position.x];
            }
        }


        public bool GridCoordinatesValid(Vector2Int gridCoords)
        {
            return gridCoords.x >= 0 && gridCoords.x < ColCount && gridCoords.y >= 0 && gridCoords.y < RowCount;
        }

        public bool GridCoordinatesValid(int rowCoord, int colCoord)
        {
            // The arguments are swapped into (x = column, y = row) order.
            return GridCoordinatesValid(new Vector2Int(colCoord, rowCoord));
        }

        public void SetLabFromArray(LabTileType[][] labTiles)
        {
            _rows = new List<LabRow>(System.Array.ConvertAll(labTiles, row => new LabRow { Row = row }));
        }


        private void OnValidate()
        {
            if (_rows == null || RowCount == 0)
            {
                Debug.LogWarning($"{nameof(LabDefinition)} {name} is invalid: At least one row required.");
                return;
            }

            // -1 marks that no row length is known yet; the first row sets it. Example: lengths 3,
            // 3, 4 warn at row 2.
            int rowLength = -1;
            for (int rowIdx = 0; rowIdx < RowCount; rowIdx++)
            {
                if (_rows[rowIdx] == null || _rows[rowIdx].Length == 0)
                {
                    Debug.LogWarning($"{nameof(LabDefinition)} {name} is invalid: Row {rowIdx} has no elements.");
                    // Only the first problem found is reported.
                    return;
                }

                if (rowLength == -1)
                {
                    rowLength = _rows[rowIdx].Length;
                }
                else if (rowLength != _rows[rowIdx].Length)
                {
                    Debug.LogWarning($"{nameof(LabDefinition)} {name} is invalid: Row {rowIdx} has a different elment cound ({_rows[rowIdx].Length}) than previous rows ({rowLength}).");
                    return;
                }
            }
        }
    }
}
