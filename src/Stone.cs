/// <summary>
/// A stone tile; Break removes it through Tile.Destroy.
/// </summary>
public class Stone : Tile
{
    public void Break()
    {
        Destroy();
    }
}
