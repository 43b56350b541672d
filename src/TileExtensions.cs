using System.Collections.Generic;

/// <summary>
/// On Tile alone: a generic ToList here would be found before LINQ's for every list.
/// </summary>
public static class TileExtensions
{
    public static List<Tile> ToList(this Tile tile)
    {
        return new List<Tile> { tile };
    }
}
