/*
 * Rock-paper-scissors rules as extension methods on RPSAnswer; Beats encodes the cycle, and the
 * loss check calls it with the arguments swapped.
 */
namespace SYNEDOR.Dorvarel.MiniGames
{
    public static class RPSAnswerExtensions
    {
        public static bool Beats(this RPSAnswer answer, RPSAnswer response)
        {
            // Any value other than Rock or Paper falls to the default arm and acts as Scissors,
            // here and in GetWinner and GetLooser.
            return answer switch
            {
                RPSAnswer.Rock => response == RPSAnswer.Scissors,
                RPSAnswer.Paper => response == RPSAnswer.Rock,
                _ => response == RPSAnswer.Paper,
            };
        }

        public static bool Draws(this RPSAnswer answer, RPSAnswer response)
        {
            return answer == response;
        }

        public static bool LoosesAgainst(this RPSAnswer answer, RPSAnswer response)
        {
            return response.Beats(answer);
        }

        /// <summary>
        /// Returns the answer that beats this one, so Rock gives Paper; GetLooser returns the one
        /// it beats, so Rock gives Scissors.
        /// </summary>
        public static RPSAnswer GetWinner(this RPSAnswer answer)
        {
            return answer switch
            {
                RPSAnswer.Rock => RPSAnswer.Paper,
                RPSAnswer.Paper => RPSAnswer.Scissors,
                _ => RPSAnswer.Rock,
            };
        }

        public static RPSAnswer GetLooser(this RPSAnswer answer)
        {
            return answer switch
            {
                RPSAnswer.Rock => RPSAnswer.Scissors,
                RPSAnswer.Paper => RPSAnswer.Rock,
                _ => RPSAnswer.Paper,
            };
        }
    }
}
