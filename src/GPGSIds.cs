/// <summary>
/// Holds constant id strings for one leaderboard and one achievement.
/// </summary>
public static class GPGSIds
{
    public const string leaderboard_highscores = "YOUR_LEADERBOARD_ID";
    public const string achievement_test_achievement_1 = "YOUR_ACHIEVEMENT_ID";
}
