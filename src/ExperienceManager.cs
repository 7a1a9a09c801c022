/// <summary>
/// The player's experience level, as the economy the server last sent has it.
/// </summary>
public class ExperienceManager : Singleton<ExperienceManager>
{
    public class ExperienceLevel
    {
        public int currentLevel;
    }

    public ExperienceLevel GetExperienceLevel()
    {
        return new ExperienceLevel { currentLevel = EconomyHelper.Level };
    }
}
