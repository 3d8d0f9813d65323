/*
 * Declares the three possible rock-paper-scissors answers as an enum.
 */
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
