/*
 * Declares the three pill sizes, Small, Medium and Large, as an enum.
 */
using SYNEDOR.Dorvarel.Conditions;

using UnityEngine;




namespace SYNEDOR.Dorvarel.MiniGames
{
    public enum PillType
    {
        Small,
        Medium,
        Large
    }
}
