/// <summary>
/// A box tile; Break removes it through Tile.Destroy, marking it Destroyed.
/// </summary>
public class Box : Tile
{
    public void Break()
    {
        Destroy();
    }
}
