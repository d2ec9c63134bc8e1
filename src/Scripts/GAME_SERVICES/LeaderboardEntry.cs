/*
 * One leaderboard row as handed to the game, independent of platform.
 */
namespace ZENVOTRO
{
    public class LeaderboardEntry
    {
        public int GlobalRank;
        public string User;
        public int Score;
        public bool IsMe;
    }
}
