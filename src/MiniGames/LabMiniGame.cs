/*
 * Declares the lab mini-game's enemy behaviour options and its tile kinds.
 */
namespace SYNEDOR.Dorvarel.MiniGames
{
    [System.Serializable]
    public enum LabEnemyBehaviorType
    {
        Stay,
        Patrol,
        PingPong
    }

    [System.Serializable]
    public enum LabTileType 
    { 
        Wall_Straight, 
        Wall_Corner, 
        Wall_End, 
        Wall_ThreeWay, 
        Wall_FourWay,
        Floor,
        Floor_Bed_Top_t,
        Floor_Bed_Top_r,
        Floor_Bed_Top_b,
        Floor_Bed_Top_l,
        Floor_Bed_End_t,
        Floor_Bed_End_r,
        Floor_Bed_End_b,
        Floor_Bed_End_l
    }
}
