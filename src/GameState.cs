/*
 * Holds the parsed JSON of the loaded level, which the scene is built from.
 */
using SimpleJSON;

public class GameState
{
    public static JSONNode LoadedLevelNode;
}
