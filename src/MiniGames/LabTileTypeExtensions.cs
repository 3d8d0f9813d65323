/*
 * Classifies lab tile types. Only plain floor is walkable, and only the five wall pieces count as
 * walls. Bed floor tiles are therefore neither walkable nor walls, and any unlisted value is not a
 * wall.
 */
namespace SYNEDOR.Dorvarel.MiniGames
{
    public static class LabTileTypeExtensions
    {
        /// <summary>
        /// Checks if a tile type is walkable.
        /// </summary>
        /// <param name="type">The type we want to check for walkability.</param>
        /// <returns>If the checked tile type is walkable.</returns>
        public static bool IsWalkable(this LabTileType type)
        {
            return type == LabTileType.Floor;
        }

        /// <summary>
        /// Checks if a tile type is a wall type.
        /// </summary>
        /// <param name="type">The type we want to check for walkability.</param>
        /// <returns>If the checked tile type is a wall type.</returns>
        public static bool IsWall(this LabTileType type)
        {
            // The explicit floor arm and the default arm both give false, so only the listed wall
            // types make this true.
            return type switch
            {
                LabTileType.Wall_Straight or LabTileType.Wall_Corner or LabTileType.Wall_End or LabTileType.Wall_ThreeWay or LabTileType.Wall_FourWay => true,
                LabTileType.Floor or LabTileType.Floor_Bed_Top_t or LabTileType.Floor_Bed_Top_r or LabTileType.Floor_Bed_Top_b or LabTileType.Floor_Bed_Top_l or LabTileType.Floor_Bed_End_t or LabTileType.Floor_Bed_End_r or LabTileType.Floor_Bed_End_b or LabTileType.Floor_Bed_End_l => false,
                _ => false
            };
        }
    }
}
