/*
 * Static predicates classify board tiles by their type enum or feature flags, and a matching set
 * of string predicates tests the character codes of a level's tile strings. The movement rules
 * build on each other: the passable, stone, ice and lock checks feed CanTileMove, which in turn
 * feeds swapping and matching. CanBePassed and CanBeFilled apply the single-tile rules to every
 * tile that TileRegion.instance holds at a position. A level loader parses a level JSON into
 * GameState, and score and row or column helpers sit alongside.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace Bravivio
{
    public class Utils
{
    public static bool IsHoleTile(Tile tile)
    {
        return tile != null && tile.type == Tile.TileType.Hole;
    }

    public static bool IsStoneTile(Tile tile)
    {
        return tile != null && tile.type == Tile.TileType.Stone;
    }

    public static bool IsIceTile(Tile tile)
    {
        return tile != null && tile.type == Tile.TileType.Ice;
    }

    public static bool IsStarTile(Tile tile)
    {
        return tile != null && tile.type == Tile.TileType.Star;
    }

    public static bool IsLavaTile(Tile tile)
    {
        return tile != null && tile.type == Tile.TileType.Lava;
    }

    public static bool IsBackplaneTile(Tile tile)
    {
        return tile != null && tile.type == Tile.TileType.Backplane;
    }

    public static bool IsBoxTile(Tile tile)
    {
        return tile != null && tile.type == Tile.TileType.Box;
    }

    public static bool IsThunderTile(Tile tile)
    {
        return tile != null && tile.hasThunder;
    }
    public static bool IsFireTile(Tile tile)
    {
        return tile != null && tile.hasFire;
    }
    public static bool IsClockTile(Tile tile)
    {
        return tile != null && tile.hasClock;
    }
    public static bool IsLockTile(Tile tile)
    {
        return tile != null && tile.hasLock;
    }

    /// <summary>
    /// All seven Normal variants count as normal; null does not.
    /// </summary>
    public static bool IsNormalTile(Tile tile)
    {
        return tile != null && (tile.type == Tile.TileType.Normal || tile.type == Tile.TileType.Normal2 || tile.type == Tile.TileType.Normal3 || tile.type == Tile.TileType.Normal4 || tile.type == Tile.TileType.Normal5 || tile.type == Tile.TileType.Normal6 || tile.type == Tile.TileType.Normal7);
    }

    /// <summary>
    /// True when the code contains an "r" or an "n" anywhere, not only as its first character.
    /// </summary>
    public static bool IsNormalTile(string type)
    {
        return type.Contains("r") || type.Contains("n");
    }

    public static bool IsStoneTile(string type)
    {
        return type.Contains("s");
    }

    /// <summary>
    /// Only the first character is checked, so type must be non-empty.
    /// </summary>
    public static bool IsStarTile(string type)
    {
        return type[0] == '$';
    }

    /// <summary>
    /// A null slot and a Hole tile are both treated as empty.
    /// </summary>
    public static bool IsEmptyTile(Tile tile)
    {
        return tile == null || IsHoleTile(tile);
    }

    public static bool IsIceTile(string type)
    {
        return type.Contains("i");
    }

    /// <summary>
    /// A leading digit 0 to 3 maps to that backplane number, and any other first character gives
    /// null; type must be non-empty.
    /// </summary>
    public static int? GetBackplane(string type)
    {
        if (type[0] == '0')
        {
            return 0;
        }
        if (type[0] == '1')
        {
            return 1;
        }
        if (type[0] == '2')
        {
            return 2;
        }
        if (type[0] == '3')
        {
            return 3;
        }
        return null;
    }

    /// <summary>
    /// A null tile counts as passable, so the first check returns false before tile.hasLock is
    /// read. Passable, stone, ice and locked tiles cannot move.
    /// </summary>
    public static bool CanTileMove(Tile tile)
    {
        return !CanTileBePassed(tile) && !IsStoneTile(tile) && !IsIceTile(tile) && !tile.hasLock;
    }

    public static bool CanTileBePassed(Tile tile)
    {
        return IsEmptyTile(tile) || IsBackplaneTile(tile) || IsIceTile(tile);
    }

    /// <summary>
    /// Every tile stacked at the position must be passable; a null or empty list also counts as
    /// passable.
    /// </summary>
    public static bool CanBePassed(Vector2 position)
    {
        List<Tile> tiles = TileRegion.instance.GetTiles(position);
        return tiles == null || tiles.FindAll(CanTileBePassed).Count == tiles.Count;
    }

    /// <summary>
    /// Unlike CanTileBePassed, a Hole tile is not fillable; only a null slot, a backplane or ice
    /// is.
    /// </summary>
    public static bool CanTileBeFilled(Tile tile)
    {
        return tile == null || IsBackplaneTile(tile) || IsIceTile(tile);
    }

    public static bool CanBeFilled(Vector2 position)
    {
        List<Tile> tiles = TileRegion.instance.GetTiles(position);
        return tiles == null || tiles.FindAll(CanTileBeFilled).Count == tiles.Count;
    }

    /// <summary>
    /// Lava may only be swapped with a normal tile, and both tiles must still pass the single-tile
    /// check, so the lava tile must itself be movable.
    /// </summary>
    public static bool CanBeSwapped(Tile tileA, Tile tileB)
    {
        if ((IsLavaTile(tileA) && !IsNormalTile(tileB))
            || (IsLavaTile(tileB) && !IsNormalTile(tileA)))
        {
            return false;
        }
        if (!CanBeSwapped(tileA) || !CanBeSwapped(tileB))
        {
            return false;
        }
        return true;
    }

    public static bool CanBeSwapped(Tile tile)
    {
        if (!CanTileMove(tile) || IsBoxTile(tile))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Locked tiles pass through the hasLock alternative even though CanTileMove rejects them, so
    /// they can join a match; star, lava and box tiles never do.
    /// </summary>
    public static bool CanTileBeMatched(Tile tile)
    {
        return tile != null && (CanTileMove(tile) || tile.hasLock) && !IsStarTile(tile) && !IsLavaTile(tile) && !IsBoxTile(tile);
    }

    /// <summary>
    /// When the numbered level file can't be read, level 1 is loaded instead; the parsed node is
    /// stored in GameState.LoadedLevelNode for later reads.
    /// </summary>
    public static void LoadLevelJson(int level)
    {
        string json = CUtils.ReadFileContent("Levels/level_" + level);
        if (json == null)
        {
            json = CUtils.ReadFileContent("Levels/level_1");
        }
        GameState.LoadedLevelNode = JSON.Parse(json);
    }

    public static float GetDeltaY(Tile tile)
    {
        return 0;
    }

    /// <summary>
    /// One tile scores 10; otherwise the score is 10 times the sum 1..n-1, so 3 tiles give 10+20=30
    /// and 4 give 60, while zero or negative counts give 0.
    /// </summary>
    public static int GetScore(int numTiles)
    {
        int result = numTiles == 1 ? 10 : 0;
        for (int i = 1; i < numTiles; i++)
        {
            result += i * 10;
        }
        return result;
    }

    /// <summary>
    /// Empty, star and lava tiles are exempt from explosions.
    /// </summary>
    public static bool CanBeExploded(Tile tile)
    {
        return !IsEmptyTile(tile) && !IsStarTile(tile) && !IsLavaTile(tile);
    }

    /// <summary>
    /// tile must not be null; tiles already destroyed or queued for destruction are not alive.
    /// </summary>
    public static bool IsAlive(Tile tile)
    {
        return tile.status != Tile.Status.Destroyed && tile.status != Tile.Status.WillBeDestroyed;
    }

    /// <summary>
    /// Collects all tiles stacked at each position, in position order; positions where TileRegion
    /// returns null add nothing.
    /// </summary>
    public static List<Tile> GetAllTiles(List<Vector2> positions)
    {
        List<Tile> results = new List<Tile>();
        foreach (var position in positions)
        {
            var tiles = TileRegion.instance.GetTiles(position);
            if (tiles != null)
            {
                results.AddRange(tiles);
            }
        }
        return results;
    }

    /// <summary>
    /// The column span comes from TileUtils.numRow.
    /// </summary>
    public static List<Tile> GetAllTilesInCol(int col)
    {
        return GetAllTiles(TileUtils.GetPositionsInCol(col));
    }

    public static List<Tile> GetAllTilesInRow(int row)
    {
        return GetAllTiles(TileUtils.GetPositionsInRow(row));
    }

    public static bool MustBeUnlock(Tile tile)
    {
        return IsLockTile(tile);
    }

    /// <summary>
    /// A tile is special if it carries any of the thunder, fire or clock flags, whatever its type.
    /// </summary>
    public static bool IsSpecialTile(Tile tile)
    {
        return IsThunderTile(tile) || IsFireTile(tile) || IsClockTile(tile);
    }
}
}
