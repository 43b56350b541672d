using System.Collections.Generic;
using System.Linq;
using Bravivio;
using UnityEngine;
using Xunit;

public class RuleTests
{
    /// <summary>
    /// Builds a bare Tile on a new GameObject so the predicates can be checked without a board;
    /// each call adds another object to the scene, and the lock flag defaults to off.
    /// </summary>
    private static Tile Make(Tile.TileType type, bool locked = false)
    {
        var tile = new GameObject("tile").AddComponent<Tile>();
        tile.type = type;
        tile.hasLock = locked;
        return tile;
    }

    [Fact]
    public void TilePredicatesReadTypeFlagsAndLevelCodes()
    {
        Assert.True(Utils.IsNormalTile(Make(Tile.TileType.Normal6)));
        Assert.False(Utils.IsNormalTile(Make(Tile.TileType.Hole)));
        Assert.True(Utils.IsEmptyTile(null) && Utils.IsEmptyTile(Make(Tile.TileType.Hole)));
        // A null tile counts as empty but never as star, thunder or lock.
        Assert.False(Utils.IsStarTile((Tile)null) || Utils.IsThunderTile(null) || Utils.IsLockTile(null));
        Assert.True(Utils.CanTileBePassed(Make(Tile.TileType.Ice)) && Utils.CanTileBePassed(Make(Tile.TileType.Backplane)));
        Assert.False(Utils.CanTileBeFilled(Make(Tile.TileType.Hole)));
        // A lock stops movement even on a Normal tile, yet the next test expects a locked Normal
        // tile to stay matchable.
        Assert.False(Utils.CanTileMove(null) || Utils.CanTileMove(Make(Tile.TileType.Stone)) || Utils.CanTileMove(Make(Tile.TileType.Normal, locked: true)));
        Assert.True(Utils.CanTileMove(Make(Tile.TileType.Box)));
        Assert.False(Utils.CanBeExploded(Make(Tile.TileType.Star)) || Utils.CanBeExploded(Make(Tile.TileType.Lava)));

        // The string overloads read level codes: "rl" and "n3" count as normal and "s1" does not,
        // and a star code needs "$" first, so "$2" passes and "2$" fails.
        Assert.True(Utils.IsNormalTile("rl") && Utils.IsNormalTile("n3") && !Utils.IsNormalTile("s1"));
        Assert.True(Utils.IsStarTile("$2") && !Utils.IsStarTile("2$"));
        Assert.True(Utils.IsIceTile("ri2") && Utils.IsStoneTile("s"));
    }

    /// <summary>
    /// Lava swaps with a colour tile in either order, but not with lava or a box, and any swap onto
    /// a locked tile fails.
    /// </summary>
    [Fact]
    public void LavaSwapsOnlyWithAColourAndLockedTilesStillMatch()
    {
        var lava = Make(Tile.TileType.Lava);
        Assert.True(Utils.CanBeSwapped(lava, Make(Tile.TileType.Normal3)));
        Assert.True(Utils.CanBeSwapped(Make(Tile.TileType.Normal3), lava));
        Assert.False(Utils.CanBeSwapped(lava, Make(Tile.TileType.Lava)));
        Assert.False(Utils.CanBeSwapped(lava, Make(Tile.TileType.Box)));
        Assert.False(Utils.CanBeSwapped(Make(Tile.TileType.Normal), Make(Tile.TileType.Box)));
        Assert.False(Utils.CanBeSwapped(Make(Tile.TileType.Normal), Make(Tile.TileType.Normal2, locked: true)));

        Assert.True(Utils.CanTileBeMatched(Make(Tile.TileType.Normal, locked: true)));
        Assert.False(Utils.CanTileBeMatched(null));
        Assert.False(Utils.CanTileBeMatched(Make(Tile.TileType.Star)));
        Assert.False(Utils.CanTileBeMatched(Make(Tile.TileType.Box)));
        Assert.False(Utils.CanTileBeMatched(Make(Tile.TileType.Stone)));
    }

    [Fact]
    public void BackplaneDigitAndScore()
    {
        // Only a leading digit counts: "0r" gives 0 and "3s" gives 3, while "4r" gives null, so 4
        // lies outside the accepted digits, and "r2" gives null because the digit is not first.
        Assert.Equal(new int?[] { 0, 3, null, null }, new[] { "0r", "3s", "4r", "r2" }.Select(Utils.GetBackplane));
        // Match size maps to score: 1 and 2 both give 10, then 3 gives 30, 4 gives 60 and 5 gives
        // 100.
        Assert.Equal(new[] { 0, 10, 10, 30, 60, 100 }, new[] { 0, 1, 2, 3, 4, 5 }.Select(Utils.GetScore));
    }

    [Fact]
    public void BoardGeometry()
    {
        // numCol and numRow are static, so these values stay set for any later test that reads
        // them.
        TileUtils.numCol = 4;
        TileUtils.numRow = 3;
        // Cells come back in order from start to end, inclusive, and the path may run downward as
        // well.
        Assert.Equal(new[] { new Vector2(0, 2), new Vector2(1, 2), new Vector2(2, 2), new Vector2(3, 2) }, TileUtils.GetPositions(new Vector2(0, 2), new Vector2(3, 2)));
        Assert.Equal(new[] { new Vector2(1, 3), new Vector2(1, 2), new Vector2(1, 1) }, TileUtils.GetPositions(new Vector2(1, 3), new Vector2(1, 1)));
        // With a start off the board at (7,-1), only the end cell (3,0) is expected.
        Assert.Equal(new[] { new Vector2(3, 0) }, TileUtils.GetPositions(new Vector2(7, -1), new Vector2(3, 0)));

        // x is held to 0..numCol-1 and a negative y is raised to 0, but y 5 stays even though
        // numRow is 3.
        Assert.Equal(new Vector2(0, 5), TileUtils.ClampPosition(new Vector2(-1, 5)));
        Assert.Equal(new Vector2(3, 0), TileUtils.ClampPosition(new Vector2(9, -2)));

        Assert.True(TileUtils.NearBy(new Vector2(1, 1), new Vector2(1, 2)));
        Assert.False(TileUtils.NearBy(new Vector2(1, 1), new Vector2(2, 2)));
        // (4,0) lies past the last column, so it is not a neighbour.
        Assert.False(TileUtils.NearBy(new Vector2(3, 0), new Vector2(4, 0)));

        // The expected order is a 3x3 block read row by row from y+1 down, left to right, so index
        // 4 is the centre; negative cells are kept, with no board-bounds filtering.
        var around = TileUtils.GetAroundPositions(new Vector2(0, 0));
        Assert.Equal(9, around.Count);
        Assert.Equal(new Vector2(-1, 1), around[0]);
        Assert.Equal(new Vector2(0, 0), around[4]);
        Assert.Equal(new Vector2(0, -1), around[7]);
        // Radius 2 gives 5x5 = 25 cells, and a first cell of (0,3) means the centre (2.7,1.2) is
        // taken as (2,1).
        Assert.Equal(25, TileUtils.GetAroundPositions(new Vector2(2.7f, 1.2f), 2).Count);
        Assert.Equal(new Vector2(0, 3), TileUtils.GetAroundPositions(new Vector2(2.7f, 1.2f), 2)[0]);

        // The expected order is up, down, left, right.
        Assert.Equal(new[] { new Vector2(1, 2), new Vector2(1, 0), new Vector2(0, 1), new Vector2(2, 1) }, TileUtils.GetAround4Positions(new Vector2(1, 1)));
        // The two cells are neighbours, so each appears in the other's list: 4+4 = 8 cells with no
        // repeats.
        var union = TileUtils.GetAround4Positions(new List<Vector2> { new Vector2(1, 1), new Vector2(2, 1) });
        Assert.Equal(union.Distinct().Count(), union.Count);
        Assert.Equal(8, union.Count);
        Assert.Contains(new Vector2(1, 1), union);

        // An empty list passes, and one failing tile is enough to fail.
        Assert.True(TileUtils.IsTiles(Utils.IsStoneTile, new List<Tile>()));
        Assert.False(TileUtils.IsTiles(Utils.IsStoneTile, new List<Tile> { Make(Tile.TileType.Stone), Make(Tile.TileType.Box) }));
    }

    [Fact]
    public void UnknownLevelCodeLeavesTheCellEmptyAndATapOffTheBoardDoesNothing()
    {
        // Each string is a row of space-separated codes; the unknown "x" leaves cell (1,1) null,
        // yet the background still gets 9 children, one per cell.
        var region = Board.Open(new[] { "n0 n1 n2", "n3 x n4", "n2 e n1" });
        Assert.Null(region.At(1, 1));
        Assert.Equal(9, region.backgroundRegion.childCount);

        // Taps at column -1, at row 3 and on the empty cell should all leave the selection image
        // hidden.
        Host.Tap(region, -1, 0);
        Host.Tap(region, 1, 3);
        Host.Tap(region, 1, 1);
        Assert.False(region.selectedImage.activeSelf);
    }
}
