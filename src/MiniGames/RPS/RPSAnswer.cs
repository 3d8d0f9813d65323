/*
 * Declares the three possible rock-paper-scissors answers as an enum.
 */
using SYNEDOR.Dorvarel.Conditions;

using UnityEngine;

using UnityEngine.Events;




namespace SYNEDOR.Dorvarel.MiniGames
{

    [System.Serializable]
    public enum RPSAnswer
    {
        Rock,
        Paper,
        Scissors
    };
}
