/// <summary>
/// Holds the level number that Host.Start sets; GetCurrentLevel returns it, and it is 1 until set.
/// </summary>
public class LevelController
{
    public static int currentLevel = 1;

    public static int GetCurrentLevel()
    {
        return currentLevel;
    }
}
