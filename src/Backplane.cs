/// <summary>
/// A backplane tile, numbered by backplaneType; Remove takes it off the board through Tile.Destroy.
/// </summary>
public class Backplane : Tile
{
    public int backplaneType;

    public void Remove()
    {
        Destroy();
    }
}
