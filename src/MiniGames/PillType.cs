/*
 * Declares the three pill sizes, Small, Medium and Large, as an enum.
 */
namespace SYNEDOR.Dorvarel.MiniGames
{
    public enum PillType
    {
        Small,
        Medium,
        Large
    }
}
