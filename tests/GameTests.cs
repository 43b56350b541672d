/*
 * Plays the game end to end on the stub frame loop. Each test builds a level, either from a level
 * file through Load or from inline rows through Board.Open, then swaps tiles by tapping two cells.
 * It advances time with PlayerLoop.Run, RunUntil or Host.Settle, and finally reads tiles,
 * counters, dialogs and the sounds the AudioSource recorded. Rows are written top first, so the
 * last string is row 0. The frame loop, PlayerPrefs, Random and DialogController.instance are
 * static and shared by every test, so the tests run one at a time.
 */
using System.Linq;
using Bravivio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    // No three in a line; swapping (1,1) with (1,2) makes a row of three 0s at the middle row.
    private static readonly string[] SWAP_BOARD = { "n0 n1 n2 n3 n4", "n2 n0 n3 n4 n5", "n0 n2 n0 n5 n1", "n1 n3 n4 n0 n2" };
    // Swapping the lava at (1,1) with (2,1) strikes the four tiles of colour 2.
    private static readonly string[] LAVA_BOARD = { "n2 n0 n3 n2", "n3 e 0n2 n1", "n2 n4 n0 n3" };

    /// <summary>
    /// Loads a numbered level file and builds its scene, then runs one frame so that the
    /// behaviours' Start methods have run before the asserts read the board.
    /// </summary>
    private static TileRegion Load(int level)
    {
        LevelController.currentLevel = level;
        Utils.LoadLevelJson(level);
        var region = SceneBuilder.Build();
        PlayerLoop.Run(PlayerLoop.frameTime);
        return region;
    }

    [Fact]
    public void LevelFilesLoadEachCodeAsItsKind()
    {
        var region = Load(3);
        Assert.True(region.moveRegion.activeSelf && !region.timeRegion.activeSelf);
        Assert.Equal(25, region.numMove.Number);
        Assert.Equal("LEVEL 3", region.levelText.text);
        Assert.Equal(new[] { true, true, false }, Enumerable.Range(0, 3).Select(i => region.missionRegion.transform.GetChild(i).gameObject.activeSelf));
        Assert.Equal("4", region.MissionLeft(0));
        Assert.Equal("2", region.MissionLeft(1));
        // A 6 by 7 grid has 42 cells, and the level is expected to hold one background fewer: 41.
        Assert.Equal(6 * 7 - 1, region.backgroundRegion.childCount);

        Assert.Equal(Tile.TileType.Normal, region.At(0, 5).type);
        Assert.Equal(2, ((Star)region.At(2, 5)).starType);
        Assert.Equal(new[] { 0, 1, 2 }, region.GetTiles(new Vector2(0, 3)).Take(3).Select(x => ((Backplane)x).backplaneType));
        Assert.True(Utils.IsNormalTile(region.At(0, 3)));
        Assert.True(region.At(3, 3).hasLock && region.At(3, 3).lockCover != null);
        Assert.Equal(2, ((Ice)region.At(1, 2)).iceType);
        // At gives the ice here, while index 0 of GetTiles gives a normal tile in the same cell.
        Assert.True(Utils.IsNormalTile(region.GetTiles(new Vector2(1, 2))[0]));
        Assert.True(Utils.IsHoleTile(region.At(3, 2)));
        var thunder = (Thunder)region.At(2, 1);
        Assert.True(thunder.hasThunder && thunder.isHorizontal && thunder.type == Tile.TileType.Normal5);
        Assert.False(((Thunder)region.At(4, 1)).isHorizontal);
        var fire = region.At(3, 0);
        Assert.True(fire.hasFire && fire.type == Tile.TileType.Normal4);
        Assert.Same(MonoUtils.instance.fireSprites[3], fire.transform.Find("Image").GetComponent<Image>().sprite);

        region = Load(2);
        Assert.True(region.timeRegion.activeSelf && !region.moveRegion.activeSelf);
        Assert.Equal(60, region.timer.timeValue);
        Assert.Equal(2, region.GetTiles(new Vector2(0, 1)).Count(Utils.IsStoneTile));
        Assert.IsType<Stone>(Assert.Single(region.GetTiles(new Vector2(1, 4))));
        Assert.True(Utils.IsLavaTile(region.At(3, 3)));
        Assert.IsType<Box>(region.At(1, 2));
        Assert.IsType<Star>(region.At(2, 6));

        region = Load(99);
        Assert.True(Utils.IsHoleTile(region.At(0, 0)) && Utils.IsHoleTile(region.At(6, 0)));
        Assert.IsType<Thunder>(region.At(2, 1));
    }

    [Fact]
    public void SwapThatMatchesScoresAndRefillsAndOneThatDoesNotSwapsBack()
    {
        // With rows listed top first, (1,1) is the n2 in the third string and (1,2) is the n0
        // above it, so the swap drops the n0 down to make n0 n0 n0 on row 1; those are the three
        // tiles held in matched.
        var region = Board.Open(SWAP_BOARD);
        var matched = new[] { region.At(0, 1), region.At(1, 2), region.At(2, 1) };
        region.Swap(1, 1, 1, 2);
        Host.Settle(region);

        Assert.True(Board.Gone(matched));
        Assert.True(region.score.Number >= 30);
        Assert.Equal(19, region.numMove.Number);
        // i walks the 5 by 4 board, so i = 13 checks column 3, row 2; every cell must be filled
        // again after the refill.
        Assert.All(Enumerable.Range(0, 20), i => Assert.NotNull(region.At(i % 5, i / 5)));

        region = Board.Open(SWAP_BOARD);
        var left = region.At(3, 0);
        var right = region.At(4, 0);
        // (3,0) and (4,0) are the n0 and n2 of the bottom row; swapping them lines up no three, so
        // both tiles return to their cells, no move is spent and the NotSwap sound is recorded.
        region.Swap(3, 0, 4, 0);
        Host.Settle(region);

        Assert.Same(left, region.At(3, 0));
        Assert.Same(right, region.At(4, 0));
        Assert.Equal(left.transform.position, region.At(3, 0).transform.position);
        Assert.Equal(20, region.numMove.Number);
        Assert.Equal(0, region.score.Number);
        Assert.Contains(Sound.instance.others[(int)Sound.Others.NotSwap], Sound.instance.audioSource.played);
    }

    [Fact]
    public void MatchesOfFourOrLOrFiveLeaveThunderFireOrLava()
    {
        var region = Board.Open(new[] { "n2 n3 n0 n4", "n0 n0 n1 n0", "n3 n4 n2 n5" });
        // The n0 at (2,2) drops to make n0 n0 n0 n0 across row 1, a row of four, and the assert
        // expects a Thunder at (2,1) that is not horizontal and of type Normal.
        region.Swap(2, 1, 2, 2);
        PlayerLoop.Run(0.4f);
        var thunder = region.At(2, 1) as Thunder;
        Assert.True(thunder != null && thunder.hasThunder && !thunder.isHorizontal && thunder.type == Tile.TileType.Normal);

        region = Board.Open(new[] { "n2 n0 n3 n4", "n3 n0 n4 n2", "n4 n1 n0 n0", "n2 n0 n3 n4" });
        // The n0 from (1,0) rises to (1,1) and completes n0 n0 n0 up column 1 and n0 n0 n0 along
        // row 1; the two lines share (1,1), where the fire is expected.
        region.Swap(1, 1, 1, 0);
        PlayerLoop.Run(0.4f);
        Assert.True(Utils.IsFireTile(region.At(1, 1)));
        Assert.Equal(Tile.TileType.Normal, region.At(1, 1).type);

        region = Board.Open(new[] { "n2 n3 n0 n4 n5", "n0 n0 n1 n0 n0", "n3 n4 n2 n5 n3" });
        // The swap makes five n0 in a row along row 1, which should leave lava at (2,1).
        region.Swap(2, 1, 2, 2);
        PlayerLoop.Run(0.4f);
        Assert.True(Utils.IsLavaTile(region.At(2, 1)));
    }

    [Fact]
    public void ThunderClearsItsRowFireItsSquareAndLavaItsColour()
    {
        var region = Board.Open(new[] { "n4 n5 n0 n1 n3", "t00 n0 n1 n3 n2", "n1 n2 n3 n4 n5" });
        // On row 1 after the swap, the thunder t00 at (0,1), the n0 at (1,1) and the n0 dropped
        // from (2,2) match, and (3,1) and (4,1), which are not in the match, must go with the rest
        // of the row.
        var row = new[] { region.At(0, 1), region.At(1, 1), region.At(2, 2), region.At(3, 1), region.At(4, 1) };
        region.Swap(2, 1, 2, 2);
        Host.Settle(region);
        Assert.True(Board.Gone(row));

        region = Board.Open(new[] { "n2 n3 n4 n5", "n4 n1 n0 n2", "n3 f0 n1 n0", "n5 n2 n3 n1" });
        // These are the six tiles next to the fire at (1,1) that the list names, all inside its
        // three by three square; (3,0) is two columns away and must stay.
        var around = new[] { region.At(0, 0), region.At(1, 0), region.At(2, 0), region.At(0, 2), region.At(1, 2), region.At(0, 1) };
        var outside = region.At(3, 0);
        // The n0 from (2,2) drops beside the fire to make f0 n0 n0 on row 1.
        region.Swap(2, 1, 2, 2);
        Host.Settle(region);
        Assert.True(Board.Gone(around));
        Assert.NotEqual(Tile.Status.Destroyed, outside.status);

        region = Board.Open(LAVA_BOARD);
        var lava = region.At(1, 1);
        var colour = region.GetAllTiles().FindAll(x => x.type == Tile.TileType.Normal3).ToArray();
        region.Swap(1, 1, 2, 1);
        Host.Settle(region);
        Assert.True(Board.Gone(colour) && Board.Gone(lava));
        Assert.Equal(19, region.numMove.Number);
    }

    [Fact]
    public void ObstaclesGiveWayBesideAMatchAndBackplanesCount()
    {
        var region = Board.Open(new[] { "n4 n0 n5 n1 n2", "s1 n1 n0l 0n0 b", "n5 n3 n3 n2i0 n4" }, missions: "1");
        var stone = region.At(0, 1);
        var locked = region.At(2, 1);
        var box = region.At(4, 1);
        var ice = region.At(3, 0);
        var underIce = region.GetTiles(new Vector2(3, 0))[0];
        // The n0 at (1,2) drops to make three n0 on row 1 across columns 1 to 3, taking in the
        // locked tile at (2,1); the stone at (0,1) and the box at (4,1) sit beside the match, and
        // the ice at (3,0) sits under it.
        region.Swap(1, 1, 1, 2);
        // These checks run after 0.35 seconds, before Host.Settle: the locked tile has lost its
        // lock but still holds its cell, and the tile under the ice is still at (3,0).
        PlayerLoop.Run(0.35f);

        Assert.True(Board.Gone(stone, box, ice));
        Assert.False(locked.hasLock);
        Assert.Same(locked, region.At(2, 1));
        Assert.Same(underIce, region.At(3, 0));
        Host.Settle(region);
        // Mission slot 0 started at 1 and must read 0 once the board settles, with the slot's
        // third child then shown.
        Assert.Equal("0", region.MissionLeft(0));
        Assert.True(region.missionRegion.transform.GetChild(0).GetChild(2).gameObject.activeSelf);
    }

    [Fact]
    public void StarReachingTheBottomIsCollected()
    {
        var region = Board.Open(new[] { "n2 n3 n4 n5", "n4 $1 n0 n2", "n0 n0 n1 n3" }, missions: "0-1");
        var star = region.At(1, 1);
        // The n0 at (2,1) drops to row 0 to make n0 n0 n0 there, and the star at (1,1) then falls
        // into the cleared bottom row.
        region.Swap(2, 0, 2, 1);
        Host.Settle(region);
        PlayerLoop.Run(0.6f);

        Assert.True(Board.Gone(star));
        Assert.Equal("0", region.MissionLeft(0));
        Assert.Contains(Sound.instance.others[(int)Sound.Others.CollectStar], Sound.instance.audioSource.played);

        // A refill star under 15 seconds, where seed 4 also rolls a clock for its cell, falls in.
        region = Board.Open(SWAP_BOARD, missions: "0-1", limit: "time", limitValue: 10);
        // The seed is set after Open, so the refill that follows this swap draws from seed 4; a y
        // below 4 puts the star inside the four rows.
        UnityEngine.Random.InitState(4);
        region.Swap(1, 1, 1, 2);
        Host.Settle(region);
        Assert.True(Assert.Single(region.GetAllTiles().OfType<Star>()).position.y < 4);
    }

    [Fact]
    public void BoardWithNoMoveIsReshuffledAndAnIdleBoardShowsAHint()
    {
        // No colour appears three times on this 3 by 3 board, so no swap can match; the
        // fade_in_out trigger must fire once and the tiles are reshuffled into the 2 colours
        // allowed.
        var region = Board.Open(new[] { "n0 n1 n2", "n3 n4 n5", "n1 n2 n0" }, colours: 2);
        Assert.Equal(1, region.noFindMatch.TriggerCount("fade_in_out"));
        Assert.Equal(2, region.GetAllTiles().Select(x => x.type).Distinct().Count());

        Assert.DoesNotContain(region.GetAllTiles(), x => x.GetComponent<Animator>().GetBool("shake"));
        // After 4.1 seconds (205 frames) of idling, the hint must shake exactly two tiles.
        PlayerLoop.Run(4.1f);
        Assert.Equal(2, region.GetAllTiles().Count(x => x.GetComponent<Animator>().GetBool("shake")));
    }

    [Fact]
    public void TimeLevelCountsDownAfterTheSlideInAndEndsAtZero()
    {
        var region = Board.Open(SWAP_BOARD, limit: "time", limitValue: 3);
        Assert.Equal(3, region.timer.timeValue);
        PlayerLoop.Run(1f);
        Assert.Equal(2, region.timer.timeValue);
        // Runs up to 10 seconds (500 frames) and stops on the first frame that shows a dialog.
        PlayerLoop.RunUntil(() => DialogController.instance.current != null, 10f);

        Assert.Equal(0, region.timer.timeValue);
        var dialog = Assert.IsType<BuyMoveDialog>(DialogController.instance.current);
        Assert.Contains("30 more seconds", dialog.message.text);
    }

    [Fact]
    public void ClockLandingAfterTheCountdownEndedCountsItsSecondsDown()
    {
        var region = Board.Open(LAVA_BOARD, limit: "time", limitValue: 3);
        // A tile that carries a clock, as TileRegion's refill gives one under 15 seconds.
        var tile = region.At(0, 0);
        var clock = Object.Instantiate(MonoUtils.instance.clock, tile.transform.position, Quaternion.identity);
        clock.name = "Clock";
        clock.transform.SetParent(tile.transform);
        tile.hasClock = true;
        // The lava's strikes clear the clock's tile as the countdown reaches 0.
        PlayerLoop.Run(2.5f);
        region.Swap(1, 1, 2, 1);
        Host.Settle(region);
        // The count had already reached 0, yet the clock's seconds still reach the timer, which
        // must read 5.
        Assert.Equal(5, region.timer.timeValue);

        PlayerLoop.RunUntil(() => DialogController.instance.current != null, 10f);
        Assert.Equal(0, region.timer.timeValue);
        Assert.IsType<BuyMoveDialog>(DialogController.instance.current);
    }

    [Fact]
    public void PassedLevelShowsTheEndDialogWithItsStars()
    {
        // Row 1 holds 0n0 at (2,1) in place of n0; the single allowed move makes the same three as
        // in SWAP_BOARD and must meet the 30-point target.
        var region = Board.Open(new[] { "n0 n1 n2 n3 n4", "n2 n0 n3 n4 n5", "n0 n2 0n0 n5 n1", "n1 n3 n4 n0 n2" }, limitValue: 1, points: 30);
        region.Swap(1, 1, 1, 2);
        Host.Settle(region);

        var dialog = Assert.IsType<EndLevelDialog>(DialogController.instance.current);
        Assert.Contains("COMPLETE", dialog.title.text);
        Assert.Equal(region.progress.MaxReachTarget(), dialog.stars.Count(x => x.activeSelf));
        Assert.True(region.progress.MaxReachTarget() > 0);
        Assert.Contains(Sound.instance.others[(int)Sound.Others.Complete], Sound.instance.audioSource.played);
    }

    [Fact]
    public void LavaSwapAsTheLastMoveEndsTheLevelOnlyAfterItsStrikes()
    {
        // With one move and 20 points, the dialog must be the completed one, which tests that the
        // level is judged only after the lava's strikes.
        var region = Board.Open(LAVA_BOARD, limitValue: 1, points: 20);
        region.Swap(1, 1, 2, 1);
        Host.Settle(region);

        var dialog = Assert.IsType<EndLevelDialog>(DialogController.instance.current);
        Assert.Contains("COMPLETE", dialog.title.text);
    }

    [Fact]
    public void RunningOutOffersMovesForRubies()
    {
        // With a balance of 0, Play on the offer opens the shop; a later balance of 5 is spent
        // exactly on the 5 moves.
        PlayerPrefs.SetInt(CurrencyController.BALANCE_KEY, 0);
        var region = Board.Open(SWAP_BOARD, limitValue: 1);
        region.Swap(1, 1, 1, 2);
        Host.Settle(region);
        var buyMove = Assert.IsType<BuyMoveDialog>(DialogController.instance.current);
        Assert.Contains("5 more moves", buyMove.message.text);

        buyMove.OnPlayOnClick();
        Assert.Equal("Shop", DialogController.instance.current.name);
        Assert.False(buyMove.gameObject.activeSelf);
        DialogController.instance.current.Close();
        Assert.Same(buyMove, DialogController.instance.current);
        Assert.True(buyMove.gameObject.activeSelf);

        PlayerPrefs.SetInt(CurrencyController.BALANCE_KEY, 5);
        buyMove.OnPlayOnClick();
        var yesNo = Assert.IsType<YesNoDialog>(DialogController.instance.current);
        // Yes must spend the 5, close every dialog, set 5 moves and make the board playable again.
        yesNo.OnYesClick();
        Assert.Null(DialogController.instance.current);
        Assert.Equal(5, region.numMove.Number);
        Assert.Equal(0, CurrencyController.GetBalance());
        Assert.True(region.IsInteractable());

        region = Board.Open(SWAP_BOARD, limitValue: 1);
        region.Swap(1, 1, 1, 2);
        Host.Settle(region);
        ((BuyMoveDialog)DialogController.instance.current).OnGiveUpClick();
        var endLevel = Assert.IsType<EndLevelDialog>(DialogController.instance.current);
        Assert.Contains("FAILED", endLevel.title.text);
        Assert.DoesNotContain(endLevel.stars, x => x.activeSelf);
    }
}
