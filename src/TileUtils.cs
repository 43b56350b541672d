/*
 * Grid helpers turn board coordinates into position lists and look up the tiles at them through
 * TileRegion.instance. The static numRow and numCol fields give the board size and are read by
 * clamping, row and column ranges, board checks and the missing-cell scan, so they must be set
 * before those are called. Lookups return null for empty cells and keep those nulls in their
 * lists, so predicates passed in receive null for empty cells.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class TileUtils
{
    /// <summary>
    /// Board size shared by every helper here; zero until assigned.
    /// </summary>
    public static int numRow;
    public static int numCol;

    /// <summary>
    /// Clamps both ends, then steps one unit along the direction from `from` until it reaches `to`,
    /// including both ends. For (0,2) to (3,2) the direction is (1,0) and the result is
    /// (0,2),(1,2),(2,2),(3,2); equal ends give a single position.
    /// </summary>
    public static List<Vector2> GetPositions(Vector2 from, Vector2 to)
    {
        List<Vector2> positions = new List<Vector2>();
        from = ClampPosition(from);
        to = ClampPosition(to);
        Vector2 dir = (to - from).normalized;
        Vector2 cur = from;
        while (cur != to)
        {
            positions.Add(cur);
            cur += dir;
        }
        positions.Add(to);
        return positions;
    }

    /// <summary>
    /// x is clamped to the column range, but y is only kept non-negative and has no upper bound.
    /// </summary>
    public static Vector2 ClampPosition(Vector2 position)
    {
        position.x = Mathf.Clamp(position.x, 0, numCol - 1);
        position.y = Mathf.Max(0, position.y);
        return position;
    }

    public static List<Vector2> GetPositionsInRow(int row)
    {
        return GetPositions(new Vector2(0, row), new Vector2(numCol - 1, row));
    }

    public static List<Vector2> GetPositionsInCol(int col)
    {
        return GetPositions(new Vector2(col, 0), new Vector2(col, numRow - 1));
    }

    /// <summary>
    /// Removes every stopped tile from the given list in place and returns whether any moving tile
    /// remains; walking backwards keeps RemoveAt from skipping entries.
    /// </summary>
    public static bool AreTilesMoving(List<Tile> tiles)
    {
        bool result = false;
        for (int i = tiles.Count - 1; i >= 0; i--)
        {
            Tile tile = tiles[i];
            if (!tile.IsMoving())
            {
                tiles.RemoveAt(i);
            }
            else
            {
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Scans straight down from the cell below position to row 0 and returns the first tile the
    /// predicate accepts, or null if none does.
    /// </summary>
    public static Tile GetBelow(Vector2 position, Predicate<Tile> take)
    {
        for (Vector2 cur = position - Vector2.up; cur.y >= 0; cur -= Vector2.up)
        {
            Tile curTile = GetTile(cur);
            if (take(curTile))
            {
                return curTile;
            }
        }
        return null;
    }

    public static Tile GetTile(Vector2 position)
    {
        return TileRegion.instance.GetTile(position);
    }

    /// <summary>
    /// Keeps one entry per position, nulls included, so results line up with the input.
    /// </summary>
    public static List<Tile> GetTiles(List<Vector2> positions)
    {
        return positions.Select(GetTile).ToList();
    }

    public static List<Vector2> GetPositions(List<Tile> tiles)
    {
        return tiles.Select(x => x.position).ToList();
    }

    /// <summary>
    /// Same downward scan as GetBelow, but yields the matching position instead of the tile.
    /// </summary>
    private Vector2? GetBelowPosition(Tile tile, Predicate<Tile> take)
    {
        for (Vector2 cur = tile.position - Vector2.up; cur.y >= 0; cur -= Vector2.up)
        {
            Tile curTile = GetTile(cur);
            if (take(curTile))
            {
                return cur;
            }
        }
        return null;
    }

    public static List<Tile> GetTilesInCol(int col)
    {
        return GetTiles(GetPositionsInCol(col));
    }

    public static List<Tile> GetTilesInRow(int row)
    {
        return GetTiles(GetPositionsInRow(row));
    }

    /// <summary>
    /// Lists, from row 0 upward, every cell in the column that has no tile.
    /// </summary>
    public static List<Vector2> GetMissingPositions(int col)
    {
        List<Vector2> result = new List<Vector2>();
        for (int row = 0; row < numRow; row++)
        {
            Vector2 pos = new Vector2(col, row);
            if (GetTile(pos) == null)
            {
                result.Add(pos);
            }
        }
        return result;
    }

    public static bool IsInBoard(Vector2 pos)
    {
        return pos.x >= 0 && pos.x < numCol && pos.y >= 0 && pos.y < numRow;
    }

    /// <summary>
    /// True only for orthogonal neighbours on the board: a diagonal pair has squared distance 2 and
    /// the same cell 0.
    /// </summary>
    public static bool NearBy(Vector2 posA, Vector2 posB)
    {
        return IsInBoard(posA) && IsInBoard(posB) && (posA - posB).sqrMagnitude == 1;
    }

    public static List<Tile> GetAroundTiles(Vector2 center, int radius = 1)
    {
        return GetAroundPositions(center, radius).Select(GetTile).ToList();
    }

    /// <summary>
    /// Returns the (2r+1)² square around center, center included, top row first and left to right.
    /// Positions are not clipped to the board, so radius 1 gives 9 cells even at a corner.
    /// </summary>
    public static List<Vector2> GetAroundPositions(Vector2 center, int radius = 1)
    {
        var result = new List<Vector2>();
        int x = (int) center.x;
        int y = (int) center.y;
        for (int yy = y + radius; yy >= y - radius; yy--)
        {
            for (int xx = x - radius; xx <= x + radius; xx++)
            {
                var pos = new Vector2(xx, yy);
                result.Add(pos);
            }
        }
        return result;
    }

    public static List<Tile> GetAround4Tiles(Vector2 center)
    {
        return GetAround4Positions(center).Select(GetTile).ToList();
    }

    /// <summary>
    /// Order is up, down, left, right; off-board positions are included.
    /// </summary>
    public static List<Vector2> GetAround4Positions(Vector2 center)
    {
        return new Vector2[] {
            center + Vector2.up,
            center - Vector2.up,
            center - Vector2.right,
            center + Vector2.right,
        }.ToList();
    }

    /// <summary>
    /// Duplicates are removed, but input positions stay when they neighbour each other: for (0,0)
    /// and (1,0), each appears as the other's neighbour.
    /// </summary>
    public static List<Vector2> GetAround4Positions(List<Vector2> positions)
    {
        List<Vector2> result = new  List<Vector2>();
        foreach (var position in positions)
        {
            result.AddRange(GetAround4Positions(position));
        }
        result = result.Distinct().ToList();
        return result;
    }

    /// <summary>
    /// True when every tile satisfies the condition; an empty list gives true.
    /// </summary>
    public static bool IsTiles(Predicate<Tile> condition, List<Tile> tiles)
    {
        foreach (var tile in tiles)
        {
            if (!condition(tile))
            {
                return false;
            }
        }
        return true;
    }
}
