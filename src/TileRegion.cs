/*
 * Builds a match-three board from the loaded level's JSON and runs its whole play loop. Load
 * parses the level string into per-cell stacks of tiles in allTiles, then adds backgrounds,
 * borders, corners, missions and a move or time limit. A tap or drag selects a tile or swaps it
 * with a neighbour. Swap calls CheckMatch, which finds row and column runs, places special tiles
 * and hands the result to RemoveTiles. Removal breaks nearby obstacles, refills the columns
 * through UpdateRegion, waits for movement, collects stars and calls CheckMatch again, until
 * OnNoMatch ends the level, shows a hint or reshuffles. The swapping and isBusy flags block input
 * while this chain runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Bravivio;
using System.Text.RegularExpressions;
using System.Linq;
using System;
using SimpleJSON;
using UnityEngine.UI;

public class TileRegion : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    #region Props
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened board.
    /// </summary>
    public static TileRegion instance;
    /// <summary>
    /// World units per grid cell. GetWorldPos, GetTilePosition, the board size and corner offsets
    /// all scale by it.
    /// </summary>
    private const float TILE_SIZE = 0.69f;
    /// <summary>
    /// Modulus for random normal-tile types, so every generated type falls in 0..5.
    /// </summary>
    private const int MAX_NORMAL_TILE = 6;

    public GameObject selectedImage;

    public Transform backgroundRegion;
    public Transform borderRegion;
    public Transform flyingRegion;
    public Transform backplaneRegion;
    public Transform headerRegion;
    public Transform tileRegion;
    public Transform coverRegion;
    public Transform scoreRegion;

    public GameObject missionRegion;
    public GameObject timeRegion;
    public GameObject moveRegion;

    public Sprite[] missionSprites;

    public CProgress progress;
    public TimerText timer;
    public Animator noFindMatch;
    public Animator finalTry;
    public Animator good;
    public Animator excellent;
    public CTextNumber score;
    public CTextNumber numMove;
    public Text levelText;

    /// <summary>
    /// First tapped tile, kept until a second tap on a swappable neighbour starts a swap.
    /// </summary>
    private Tile selectedTile;
    /// <summary>
    /// True only while the swap tween plays and the grid is updated. Together with isBusy it
    /// decides IsInteractable.
    /// </summary>
    private bool swapping;
    /// <summary>
    /// Set when removal starts or a reshuffle begins. It is cleared only when a cascade settles, a
    /// reshuffle finishes or extra moves are bought.
    /// </summary>
    private bool isBusy;
    /// <summary>
    /// Becomes true once every mission reports completion. Nothing in this class sets it back.
    /// </summary>
    private bool missionComplete;
    /// <summary>
    /// Recomputed from the score and the level's "points" each time the end of the level is
    /// checked.
    /// </summary>
    private bool scoreComplete;

    [HideInInspector]
    public int numRow;
    [HideInInspector]
    public int numCol;
    private RectTransform rectTransform;
    /// <summary>
    /// Key is Vector2(col, row) with row 0 at the bottom. Value is the cell's stack, lowest layer
    /// first, so the last element is the visible top tile that GetTile returns. A cell whose stack
    /// empties is removed from the dictionary.
    /// </summary>
    private Dictionary<Vector2, List<Tile>> allTiles = new Dictionary<Vector2, List<Tile>>();

    /// <summary>
    /// Every tile handed a MoveTo is added here. CheckMoveTilesComplete polls this list to know
    /// when a refill has landed.
    /// </summary>
    private List<Tile> movingTiles = new List<Tile>();
    /// <summary>
    /// Holds only missions whose target is above zero, in mission-type order.
    /// </summary>
    private List<Mission> missions = new List<Mission>();
    /// <summary>
    /// Star tiles placed on the board and not yet collected. SpawnNewItem uses the count to limit
    /// how many stars are on the board at once.
    /// </summary>
    private List<Tile> currentStars = new List<Tile>();
    /// <summary>
    /// The two tiles of the current player swap. CreateSpecialTile uses them to put a special tile
    /// where the player moved. FindMatch empties the list, so later cascade matches use the middle
    /// tile instead.
    /// </summary>
    private List<Tile> swappingTiles = new List<Tile>();
    /// <summary>
    /// Clocks in flight. A clock is removed when its move completes, and refills wait until none is
    /// flying.
    /// </summary>
    private List<Clock> clocks = new List<Clock>();
    /// <summary>
    /// Lava tiles on the board. FindAvailableMove checks them first as possible moves.
    /// </summary>
    private List<Tile> lavas = new List<Tile>();
    /// <summary>
    /// Playable cells (col, row), that is, every cell that is not a hole. Borders and corners are
    /// drawn against cells missing from this list.
    /// </summary>
    private List<Vector2> backgrounds = new List<Vector2>();

    /// <summary>
    /// Upper bound, exclusive, for the random roll before randomPlus and the modulo are applied.
    /// </summary>
    private int randomMaxType;
    private int remainingMove;
    private int numClock;
    /// <summary>
    /// Per-board offset from 0 to 9 that shifts which colours the random range covers. Example:
    /// randomMaxType 4 and randomPlus 7 give raw rolls 0..3, then 7..10, then modulo 6 gives types
    /// 1, 2, 3 and 4.
    /// </summary>
    private int randomPlus;
    private bool hasThunderExplode;
    private bool hasFireExplode;
    private List<Tile> swappableTiles;
    private Tile swappableTile;
    /// <summary>
    /// While true, random tiles are rerolled so that no ready-made three-in-a-row appears. OnReady
    /// clears it, so refill tiles may form matches.
    /// </summary>
    private bool isRandomOnLoad = true;
    private LimitType limitType;
    /// <summary>
    /// For each column, the spawn position above the board. It moves up one row per spawned tile,
    /// so new tiles queue above one another before they fall.
    /// </summary>
    private Vector2[] morePositions;
    /// <summary>
    /// Time-based token stamped by each OnNoMatch. A pending ShowMatch gives its hint only if the
    /// token has not changed since it started.
    /// </summary>
    private double showID;
    /// <summary>
    /// Normal tiles captured for a reshuffle. The list is filled when tiles shrink and recoloured
    /// by ReplaceTiles 1.2 seconds later.
    /// </summary>
    private List<Tile> replaceTiles;

    public enum LimitType { Move, Time };
    #endregion

    void Awake()
    {
        instance = this;
        // The integer overload of Random.Range excludes the maximum, so the result is 0..9.
        randomPlus = UnityEngine.Random.Range(0, 10);
    }

    public void Start()
    {
        // Load sets the final board position first. The board is then moved 6 units left and
        // tweened back, and iTween sends the "OnReady" message when it arrives.
        Load();
        // tweening effect
        var moveBy = Vector3.right * 6f;
        this.transform.position -= moveBy;
        iTween.MoveBy(this.gameObject, iTween.Hash("amount", moveBy, "speed", 9, "oncomplete", "OnReady"));
    }

    private void OnReady()
    {
        // Only time mode uses the timer. Move mode counts down through OnMoveUsed instead.
        if (limitType == LimitType.Time)
        {
            timer.onCountDownComplete += OnReachLimit;
            timer.Run();
        }
        // From here on, random refill tiles may form matches. CheckMatch removes any match present
        // or, if there is none, goes to OnNoMatch for a hint or a reshuffle.
        isRandomOnLoad = false;
        CheckMatch();
    }

    private void Load()
    {
        // Missions must exist before tiles spawn, because star tokens look up their mission by
        // itemID and increase its numDistribution.
        LoadMission(GameState.LoadedLevelNode);

        // Format: rows separated by '.', cells separated by whitespace, with the first row in the
        // string at the top of the board.
        var tilePos = GameState.LoadedLevelNode["tile_pos"].Value.Trim();
        levelText.text = "LEVEL " + LevelController.GetCurrentLevel();
        var rows = tilePos.Split(new char[] { '.' });

        randomMaxType = GameState.LoadedLevelNode["random_max_type"].AsInt;
        // The progress bar's maximum is twice the winning score.
        progress.maxProgress = GameState.LoadedLevelNode["points"].AsInt * 2;

        // hint! numRow must be the total of items in rows
        numRow = rows.Length;
        // hint! numCol must be the length of any items in rows
        numCol = Regex.Split(rows[0].Trim(), @"\s+").Length;

        // TileUtils keeps its own static copy of the board size for its helpers.
        TileUtils.numRow = numRow;
        TileUtils.numCol = numCol;

        for (var row = 0; row < numRow; row++)
        {
            // Reads the string from its last row, so grid row 0 is the bottom. Example: with 9
            // rows, grid row 0 reads rows[8] and grid row 8 reads rows[0].
            var row_string = rows[numRow - row - 1].Trim();
            var cols = Regex.Split(row_string, @"\s+");
            for (var col = 0; col < numCol; col++)
            {
                var item = cols[col];

                // The backplane goes into the stack before the cell's item, so the item sits above
                // it.
                int? backplane = Utils.GetBackplane(item);
                if (backplane.HasValue)
                {
                    SpawnBackplane(row, col, backplane.Value);
                }

                var tile = SpawnItem(item, row, col);
                // Hole cells get no background, which keeps them out of the backgrounds list.
                if (!Utils.IsHoleTile(tile))
                {
                    SpawnBackground(row, col);
                }

                // Ice is an extra layer on top of the cell's item. The digit after the first 'i'
                // chooses level 0, 1 or 2. A missing or other character falls back to "i1".
                if (Utils.IsIceTile(item))
                {
                    var index = item.IndexOf('i');
                    if (index + 1 < item.Length)
                    {
                        if (item[index + 1] == '0' || item[index + 1] == '1' || item[index + 1] == '2')
                        {
                            SpawnItem("i" + item[index + 1], row, col);
                            continue;
                        }
                    }
                    SpawnItem("i1", row, col);
                }
            }
        }
        // Borders and corners come after every cell exists, because they look at the neighbours in
        // backgrounds.
        SpawnBorders();
        SpawnCorners();

        LoadLimitType(GameState.LoadedLevelNode);

        // update border
        rectTransform = this.GetComponent<RectTransform>();
        // The 0.13 margin is the 0.065 offset in GetWorldPos on each side. Example: 9 columns give
        // a width of 9 × 0.69 + 0.13 = 6.34.
        var width = numCol * TILE_SIZE + 0.13f;
        var height = numRow * TILE_SIZE + 0.13f;
        rectTransform.sizeDelta = new Vector2(width * 100, height * 100);
        // GetWorldPos measures cells from this transform's position, so this line centres the
        // board on x = 0 and places it 0.9 below centre vertically.
        this.transform.position = new Vector3(-width / 2, -height / 2 - 0.9f);
    }

    private void LoadMission(JSONNode N)
    {
        // Dash-separated counts, where the index is the Mission.Type value. Example: "0-12-0"
        // keeps only type 1, with a target of 12. int.Parse throws on an entry that is not
        // numeric.
        string[] missionTarget = N["mission_target"].Value.Split(new char[] { '-' });
        int type = 0;
        foreach (var item in missionTarget)
        {
            Mission mission = new Mission();
            mission.missionType = (Mission.Type)type++;
            mission.missionTarget = int.Parse(item);
            if (mission.missionTarget > 0)
            {
                mission.onMissionComplete += OnMissionComplete;
                missions.Add(mission);
            }
        }

        // One mission shows at full scale, two at 0.9, three or more at 0.8.
        var scale = missions.Count == 1 ? 1 : missions.Count == 2 ? 0.9f : 0.8f;
        for (int i = 0; i < missionRegion.transform.childCount; i++)
        {
            missionRegion.transform.GetChild(i).gameObject.SetActive(i < missions.Count);
            // Spreads the shown icons evenly around x = 0. 240 / missions.Count is integer
            // division, so at least one mission is required here. Example: 3 missions give a
            // spacing of 80 and x values of -80, 0 and 80. 2 missions give -60 and 60.
            missionRegion.transform.GetChild(i).transform.localPosition = new Vector3((i - missions.Count / 2f + 0.5f) * (240 / missions.Count), 0);
            missionRegion.transform.GetChild(i).transform.localScale = new Vector2(scale, scale);
        }

        for (int i = 0; i < missions.Count; i++)
        {
            var image = missionRegion.transform.GetChild(i).GetChild(0).GetComponent<Image>();
            var text = missionRegion.transform.GetChild(i).GetChild(1).GetComponent<Text>();
            var check = missionRegion.transform.GetChild(i).GetChild(2).gameObject;
            // The mission type is used as the sprite index and as itemID. Star tokens "$n" and
            // collected stars find their mission through this id.
            var index = (int)missions[i].missionType;
            missions[i].itemID = index;
            image.sprite = missionSprites[index];
            image.SetNativeSize();
            missions[i].text = text;
            missions[i].completeCheck = check;
            missions[i].Current = 0;
            // World position of the mission icon, which collected stars fly to.
            missions[i].imagePosition = image.transform.position;
        }
    }

    private void LoadLimitType(JSONNode N)
    {
        var limitTypeString = N["limit_type"].Value;
        // Any value other than "time" selects the move limit.
        limitType = limitTypeString == "time" ? LimitType.Time : LimitType.Move;
        timeRegion.SetActive(limitType == LimitType.Time);
        moveRegion.SetActive(limitType == LimitType.Move);

        var limitValue = N["limit_value"].AsInt;
        if (limitType == LimitType.Time)
        {
            timer.timeValue = limitValue;
        }
        else
        {
            numMove.Number = limitValue;
        }
    }

    private void SpawnBackground(int row, int col)
    {
        var obj = Instantiate(MonoUtils.instance.tileBG);
        obj.transform.SetParent(backgroundRegion);
        obj.transform.localScale = Vector3.one;
        obj.transform.position = GetWorldPos(row, col);
        backgrounds.Add(new Vector2(col, row));
    }

    private void SpawnBackplane(int row, int col, int type)
    {
        var position = new Vector2(col, row);
        // A backplane of type n stacks n + 1 layers, backplanes[0] through backplanes[n]. Each
        // removal over the cell peels one layer. Example: type 2 needs three removals to clear.
        for (var i = 0; i <= type; i++)
        {
            var backplane = Instantiate(MonoUtils.instance.backplanes[i]);
            backplane.transform.SetParent(backplaneRegion);
            backplane.transform.localScale = Vector3.one;
            backplane.transform.position = GetWorldPos(row, col);
            AddTile2Position(backplane, position);
        }
    }

    /// <summary>
    /// For every playable cell, each of the four neighbours without a background gets a border
    /// piece on that side.
    /// </summary>
    private void SpawnBorders()
    {
        for (var row = 0; row < numRow; row++)
        {
            for (var col = 0; col < numCol; col++)
            {
                var position = new Vector2(col, row);
                var tile = GetTile(position);
                if (Utils.IsHoleTile(tile))
                {
                    continue;
                }

                var positions = TileUtils.GetAround4Positions(position);
                for (var i = 0; i < positions.Count; i++)
                {
                    if (!backgrounds.Contains(positions[i]))
                    {
                        // Maps the neighbour index 0..3 to up, down, left and right, with the
                        // matching rotation.
                        var face = i == 0 ? Vector3.up : (i == 1 ? Vector3.down : (i == 2 ? Vector3.left : Vector3.right));
                        var rotation = i == 0 ? 180 : (i == 1 ? 0 : (i == 2 ? -90 : 90));

                        var obj = Instantiate(MonoUtils.instance.borderPrefab);
                        obj.transform.SetParent(borderRegion);
                        obj.transform.localScale = Vector3.one;
                        obj.transform.localRotation = Quaternion.Euler(0f, 0f, rotation);
                        // 0.37 is just over half a tile (0.345), which puts the piece on the
                        // cell's edge.
                        obj.transform.position = GetWorldPos(position) + 0.37f * face;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the 3x3 neighbour indexing implied by the offsets: 0-2 are the row above from left to
    /// right, 3-5 the middle row, 6-8 the row below. Corners 0-3 are outer corners, where all three
    /// cells toward that corner are missing. Corners 4-7 are inner corners, where both side
    /// neighbours are playable but the diagonal is not.
    /// </summary>
    private void SpawnCorners()
    {
        for (var row = 0; row < numRow; row++)
        {
            for (var col = 0; col < numCol; col++)
            {
                var position = new Vector2(col, row);
                var tile = GetTile(position);
                if (Utils.IsHoleTile(tile))
                {
                    continue;
                }

                var positions = TileUtils.GetAroundPositions(position);

                List<int> corners = new List<int>();
                List<Vector3> delta = new List<Vector3>();

                if (HasNoBackgrounds(positions, 1, 2, 5))
                {
                    corners.Add(0);
                    delta.Add(new Vector3(1, 1));
                }

                if (HasNoBackgrounds(positions, 5, 7, 8))
                {
                    corners.Add(1);
                    delta.Add(new Vector3(1, -1));
                }

                if (HasNoBackgrounds(positions, 3, 6, 7))
                {
                    corners.Add(2);
                    delta.Add(new Vector3(-1, -1));
                }

                if (HasNoBackgrounds(positions, 0, 1, 3))
                {
                    corners.Add(3);
                    delta.Add(new Vector3(-1, 1));
                }

                if (HasCorner(positions, 3, 7, 6))
                {
                    corners.Add(4);
                    delta.Add(new Vector3(-1, -1));
                }

                if (HasCorner(positions, 1, 3, 0))
                {
                    corners.Add(5);
                    delta.Add(new Vector3(-1, 1));
                }

                if (HasCorner(positions, 1, 5, 2))
                {
                    corners.Add(6);
                    delta.Add(new Vector3(1, 1));
                }

                if (HasCorner(positions, 5, 7, 8))
                {
                    corners.Add(7);
                    delta.Add(new Vector3(1, -1));
                }

                int count = 0;
                foreach (var index in corners)
                {
                    var obj = Instantiate(MonoUtils.instance.corners[index]);
                    // Puts the piece on the cell's corner. Example: delta (1, 1) adds 0.345 to
                    // both axes of the cell centre.
                    obj.transform.position = GetWorldPos(position) + delta[count] * TILE_SIZE / 2;
                    obj.transform.SetParent(borderRegion);
                    obj.transform.localScale /= 100f;

                    count++;
                }
            }
        }
    }

    private bool HasNoBackgrounds(List<Vector2> positions, params int[] indexes)
    {
        var target = CUtils.GetList(positions, indexes);
        // True when none of the chosen neighbours is playable. An empty selection also returns
        // true.
        return target.FindAll(x => !backgrounds.Contains(x)).Count == target.Count;
    }

    private bool HasCorner(List<Vector2> positions, params int[] indexes)
    {
        // True when the first two cells are playable and the third, the diagonal, is not.
        return backgrounds.Contains(positions[indexes[0]]) &&
            backgrounds.Contains(positions[indexes[1]]) &&
            !backgrounds.Contains(positions[indexes[2]]);
    }

    /// <summary>
    /// True when the tile has nothing playable below it in its column: either it is on row 0 and
    /// not a hole, or every cell from the row below down to row 0 is a hole. A hole on row 0
    /// returns false.
    /// </summary>
    private bool IsBottom(Vector2 position)
    {
        var tile = GetTile(position);
        if (!Utils.IsHoleTile(tile) && position.y == 0)
        {
            return true;
        }
        else if (position.y > 0)
        {
            var positions = TileUtils.GetPositions(position - Vector2.up, new Vector2(position.x, 0));
            var tiles = TileUtils.GetTiles(positions);
            return tiles.FindAll(Utils.IsHoleTile).Count == positions.Count;
        }
        return false;
    }

    private Tile SpawnItem(string itemType, Vector2 position, int sortingOrder = 0)
    {
        return SpawnItem(itemType, (int)position.y, (int)position.x, sortingOrder);
    }

    /// <summary>
    /// Reads a level token. The first branch that matches wins: normal ('n' plus digit, or 'r' for
    /// random), "-" hole, stone, star "$" plus digit, "e" lava, "i0" to "i2" ice, then any token
    /// containing 'b', 't' or 'f'. An 'l' anywhere in the token also locks the item.
    /// </summary>
    private Tile SpawnItem(string itemType, int row, int col, int sortingOrder = 0)
    {
        Tile item = null;
        var position = new Vector2(col, row);

        if (Utils.IsNormalTile(itemType))
        {
            item = Instantiate(MonoUtils.instance.tileNormal);
            var type = 1;
            if (itemType.Contains("r"))
            {
                // Rows spawn bottom-up and columns left-to-right, so the two cells to the left and
                // the two below already exist. A type equal to both left tiles, or to both lower
                // tiles, is rerolled. Example: left tiles of type 2 and 2 with a roll of 2 are
                // rejected, and the loop rolls again.
                while (true)
                {
                    type = UnityEngine.Random.Range(0, randomMaxType);
                    type = (type + randomPlus) % MAX_NORMAL_TILE;
                    if (isRandomOnLoad)
                    {
                        var xtile1 = GetTile(position - Vector2.right);
                        var xtile2 = GetTile(position - Vector2.right * 2);
                        var ytile1 = GetTile(position - Vector2.up);
                        var ytile2 = GetTile(position - Vector2.up * 2);
                        int xt1 = xtile1 == null ? -1 : (int)xtile1.type;
                        int xt2 = xtile2 == null ? -1 : (int)xtile2.type;
                        int yt1 = ytile1 == null ? -1 : (int)ytile1.type;
                        int yt2 = ytile2 == null ? -1 : (int)ytile2.type;
                        if ((type != xt1 || type != xt2) && (type != yt1 || type != yt2))
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                // Fixed type from the digit after 'n'. Example: "n3" gives type 3.
                var index = itemType.IndexOf('n');
                type = (int)Char.GetNumericValue(itemType[index + 1]);
            }
            (item as NormalTile).SetType(type);
        }
        else if (itemType == "-")
        {
            item = Instantiate(MonoUtils.instance.tileHole);
        }
        else if (Utils.IsStoneTile(itemType))
        {
            var index = itemType.IndexOf('s');
            // "s0" or "s1" spawns one stone. Any other stone token spawns both layers through
            // recursion, and this call then returns null.
            if (index + 1 < itemType.Length && (itemType[index + 1] == '0' || itemType[index + 1] == '1'))
            {
                var type = (int)Char.GetNumericValue(itemType[index + 1]);
                item = Instantiate(MonoUtils.instance.stones[type]);
            }
            else
            {
                SpawnItem("s0", row, col);
                SpawnItem("s1", row, col);
            }
        }
        else if (Utils.IsStarTile(itemType))
        {
            // The digit after the '$' is 1-based into the stars array. Each spawned star adds one
            // to its mission's numDistribution, which SpawnNewItem compares with the target.
            var type = (int)Char.GetNumericValue(itemType[1]);
            item = Instantiate(MonoUtils.instance.stars[type - 1]);
            currentStars.Add(item);

            var mission = missions.Find(x => x.itemID == type);
            mission.numDistribution++;
        }
        else if (itemType == "e")
        {
            item = Instantiate(MonoUtils.instance.lava);
            lavas.Add(item);
        }
        else if (itemType == "i0" || itemType == "i1" || itemType == "i2")
        {
            var type = (int)Char.GetNumericValue(itemType[1]);
            item = Instantiate(MonoUtils.instance.ice);
            (item as Ice).SetType(type);
        }
        else if (itemType.Contains("b"))
        {
            item = Instantiate(MonoUtils.instance.box);
        }
        else if (itemType.Contains("t"))
        {
            item = Instantiate(MonoUtils.instance.tileThunder);
            var index = itemType.IndexOf('t');
            var type = (int)Char.GetNumericValue(itemType[index + 1]);
            item.type = (Tile.TileType)type;
            // The digit after the type is the direction, where '0' means horizontal. Example:
            // "t31" is a type 3 thunder that is not horizontal.
            bool isHorizontal = itemType[index + 2] == '0';
            (item as Thunder).isHorizontal = isHorizontal;
        }
        else if (itemType.Contains("f"))
        {
            item = Instantiate(MonoUtils.instance.tileFire);
            var index = itemType.IndexOf('f');
            var type = (int)Char.GetNumericValue(itemType[index + 1]);
            item.type = (Tile.TileType)type;
            item.hasFire = true;
            var image = item.transform.FindChild("Image").GetComponent<Image>();
            image.sprite = MonoUtils.instance.fireSprites[type];
        }

        if (item != null)
        {
            // Ice goes into coverRegion so it draws above the tiles it covers.
            var region = Utils.IsIceTile(item) ? coverRegion : tileRegion;
            item.transform.SetParent(region);
            item.transform.localScale = Vector3.one;
            item.transform.position = GetWorldPos(row, col);
            item.onMoveComplete += OnMovingComplete;

            // sortingOrder is relative to the top of the stack: 0 pushes the tile on top, and -1
            // slides it under the current top (see AddTile2Position).
            AddTile2Position(item, new Vector2(col, row), sortingOrder);
        }

        if (itemType.Contains("l"))
        {
            item.hasLock = true;
            var @lock = Instantiate(MonoUtils.instance.lockCover, item.transform.position, Quaternion.identity);
            @lock.name = "LockCover";
            @lock.transform.SetParent(coverRegion);
            @lock.transform.localScale = Vector3.one;

            item.lockCover = @lock;
        }

        return item;
    }

    /// <summary>
    /// Chooses each refill tile. A star for a random unfinished non-backplane mission comes first,
    /// but only when no star is on the board, or when one is and a 4% roll (96-99 out of 0-99)
    /// succeeds. A clock tile comes next. Otherwise the refill is a random normal tile.
    /// </summary>
    private Tile SpawnNewItem(Vector2 position)
    {
        Tile item = null;

        Mission[] notCompletedMissions = missions.FindAll(x => x.numDistribution < x.missionTarget && x.missionType != Mission.Type.Backplane).ToArray();
        if (notCompletedMissions.Length > 0)
        {
            Mission selectMission = CUtils.GetRandom(notCompletedMissions);
            var type = selectMission.itemID;
            if (currentStars.Count == 0 || (currentStars.Count == 1 && UnityEngine.Random.Range(0, 100) >= 96))
            {
                item = SpawnItem("$" + type, position);
            }
        }

        // Time mode only: under 15 seconds, with numClock at most 1 and no star spawned, a 4% roll
        // gives a refill tile that carries a clock.
        if (item == null && limitType == LimitType.Time && timer.timeValue < 15 && numClock <= 1 && UnityEngine.Random.Range(0, 100) > 95)
        {
            item = SpawnItem("r", position);
            // The clock is lifted by Utils.GetDeltaY and parented to its tile, so it falls with
            // the tile.
            Clock clock = Instantiate(MonoUtils.instance.clock, item.transform.position + Utils.GetDeltaY(item) * Vector3.up, Quaternion.identity);
            // RemoveSpecialTile finds the clock by this exact name.
            clock.name = "Clock";
            clock.onMoveComplete += OnClockMoveComplete;
            clock.transform.SetParent(item.transform);
            clock.transform.localScale = Vector3.one;
            item.hasClock = true;
            numClock++;
            clocks.Add(clock);
        }

        if (item == null)
        {
            item = SpawnItem("r", position);
        }

        return item;
    }

    private void OnClockMoveComplete(Clock clock)
    {
        // Removing the clock here ends the wait in CheckMoveTilesComplete for this clock.
        clocks.Remove(clock);
    }

    private Vector3 GetWorldPos(int row, int col)
    {
        // Cell centre plus the 0.065 margin, offset from the board transform. Example: row 0,
        // column 2 gives (2.5 × 0.69 + 0.065, 0.41), which is (1.79, 0.41) from the origin.
        return new Vector3((col + 0.5f) * TILE_SIZE + 0.065f, (row + 0.5f) * TILE_SIZE + 0.065f) + this.transform.position;
    }

    private Vector3 GetWorldPos(Vector2 position)
    {
        return GetWorldPos((int)position.y, (int)position.x);
    }

    #region Gameplay
    /// <summary>
    /// A first tap selects a tile. A tap on an orthogonal neighbour that can swap with it starts
    /// Swap and clears the selection. Any other movable tile becomes the new selection.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!IsInteractable())
        {
            return;
        }

        // The position comes from Input.mousePosition, not from eventData.
        var tilePosition = GetTilePosition(Camera.main.ScreenToWorldPoint(Input.mousePosition));
        var tile = GetTile(tilePosition);
        // Tiles that cannot move are ignored, and the current selection stays.
        if (!Utils.CanTileMove(tile)) return;

        if (selectedTile != null && TileUtils.NearBy(selectedTile.position, tilePosition) && Utils.CanBeSwapped(selectedTile, tile))
        {
            StartCoroutine(Swap(selectedTile, tile));
            selectedTile = null;
            selectedImage.SetActive(false);
        }
        else
        {
            selectedTile = tile;
            selectedImage.SetActive(true);
            selectedImage.transform.position = selectedTile.transform.position;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Each drag event runs the tap logic again, so dragging onto a neighbour swaps. Once the
        // swap clears the selection, further drag events do nothing.
        if (selectedTile == null) return;

        OnPointerDown(eventData);
    }

    /// <summary>
    /// Scores the tiles and unlocks locked ones, which stay in place. The remaining tiles are taken
    /// off the grid at once, along with one backplane layer under each. Their visuals are destroyed
    /// 0.2 seconds later in IERemoveTiles, followed by a refill unless postRemove is false. Nearby
    /// obstacles break immediately.
    /// </summary>
    private void RemoveTiles(List<Tile> tiles, float updateDelay = 0f, bool postRemove = true)
    {
        isBusy = true;

        tiles = tiles.OrderBy(x => x.position.y).Where(Utils.IsAlive).ToList();

        // If no live tile remains, the method returns before scoring, and isBusy stays set by the
        // line above.
        if (tiles.Count == 0) return;

        // The score counts locked tiles too, even though they only unlock.
        PlusScore(tiles);

        var unLockTiles = tiles.FindAll(Utils.MustBeUnlock);
        var normalTiles = tiles.Except(unLockTiles).ToList();

        foreach (var tile in unLockTiles) tile.Unlock();
        // Tiles marked here fail FindMatch's Status.Normal filter, so a later check does not
        // collect them again.
        foreach (var tile in normalTiles) tile.status = Tile.Status.WillBeDestroyed;

        // The count is taken before the loop, so backplanes appended during it are destroyed later
        // but not processed as sources themselves.
        int count = normalTiles.Count;

        for (int i = 0; i < count; i++)
        {
            var tile = normalTiles[i];
            RemoveSpecialTile(tile);
            RemoveTileFromAll(tile.position);
            if (!Utils.IsBackplaneTile(tile))
            {
                // Each removed non-backplane tile peels only the topmost backplane layer in its
                // cell.
                var backplane = RemoveBackplane(tile.position);
                if (backplane != null) normalTiles.Add(backplane);
            }
        }

        StartCoroutine(IERemoveTiles(normalTiles, updateDelay, postRemove));
        // The positions include those of the peeled backplanes. Duplicates are harmless because
        // CheckForBreaking applies Distinct.
        CheckForBreaking(TileUtils.GetPositions(normalTiles));
    }

    /// <summary>
    /// Waits 0.2 seconds, destroys the visuals, then waits updateDelay (0.4 seconds after thunder,
    /// 0.3 after fire) before refilling.
    /// </summary>
    private IEnumerator IERemoveTiles(List<Tile> tiles, float updateDelay = 0f, bool updateRegion = true)
    {
        yield return new WaitForSeconds(0.2f);
        foreach (var tile in tiles)
        {
            RemoveTile(tile);
        }

        yield return new WaitForSeconds(updateDelay);

        if (updateRegion) UpdateRegion();
    }

    /// <summary>
    /// A fire removes its eight neighbours with postRemove false, so only the outer RemoveTiles
    /// call starts the refill. A clock leaves its tile and flies to the timer.
    /// </summary>
    private void RemoveSpecialTile(Tile tile)
    {
        if (Utils.IsFireTile(tile))
        {
            var explodedTiles = GetTilesExplodedByFire(tile);
            RemoveTiles(explodedTiles, 0, false);

            Instantiate(MonoUtils.instance.manaFlash, tile.transform.position, Quaternion.identity);
        }
        else if (Utils.IsClockTile(tile))
        {
            Clock clock = tile.transform.Find("Clock").GetComponent<Clock>();
            clock.transform.SetParent(headerRegion);
            clock.Move2Timer(timer);
            tile.hasClock = false;
        }
    }

    /// <summary>
    /// Looks only at the top tiles of the four orthogonal neighbours of each removed cell. Distinct
    /// lets an obstacle next to several removed cells break once per call.
    /// </summary>
    private void CheckForBreaking(List<Vector2> positions)
    {
        // exclude diagonal position
        List<Tile> surroundingTiles = TileUtils.GetTiles(TileUtils.GetAround4Positions(positions));
        surroundingTiles = surroundingTiles.Distinct().ToList();

        var stones = surroundingTiles.FindAll(Utils.IsStoneTile);
        foreach (var i in stones)
        {
            var stone = (Stone)i;
            stone.Break();
            RemoveTileFromAll(stone.position);
        }

        var ices = surroundingTiles.FindAll(Utils.IsIceTile);
        foreach (var i in ices)
        {
            var ice = (Ice)i;
            // Ice of level 0 leaves the grid. Ice of a higher level stays in its cell, and
            // Ice.Break handles it.
            if (ice.iceType == 0)
            {
                RemoveTileFromAll(ice.position);
            }
            ice.Break();
        }

        var boxes = surroundingTiles.FindAll(Utils.IsBoxTile);
        foreach (var i in boxes)
        {
            var box = (Box)i;
            box.Break();
            RemoveTileFromAll(i.position);
        }
    }

    private void OnCheckFreeStarComplete()
    {
        // The cascade has settled, so input is allowed again. CheckMatch either starts the next
        // removal or hands over to OnNoMatch.
        isBusy = false;
        CheckMatch();
    }

    private IEnumerator CheckMoveTilesComplete(Action onMoveTilesComplete)
    {
        // Polls every 0.1 seconds until every tile in movingTiles has stopped and no clock is
        // flying.
        while (TileUtils.AreTilesMoving(movingTiles) || (clocks.Find(x => x.isFlying) != null))
        {
            yield return new WaitForSeconds(0.1f);
        }
        onMoveTilesComplete();
    }

    private void UpdateRegion()
    {
        // Resets each column's spawn point to the first row above the board. Example: with 9 rows,
        // the spawns go to (col, 9), then (col, 10), and so on.
        morePositions = new Vector2[numCol];
        for (int col = 0; col < numCol; col++)
        {
            morePositions[col] = new Vector2(col, numRow);
        }

        DoUpdateRegion();

        StartCoroutine(CheckMoveTilesComplete(CheckFreeStars));
    }

    /// <summary>
    /// In the first pass, each column drops its movable tiles and spawns new tiles until its top
    /// has no gap left. In the second pass, tiles that cannot fall straight down slide diagonally.
    /// The method calls itself until nothing moves.
    /// </summary>
    private void DoUpdateRegion()
    {
        bool hasNewTile = false;
        for (int col = 0; col < numCol; col++)
        {
            // move tile down
            hasNewTile = MoveTilesDown(Utils.GetAllTilesInCol(col).FindAll(Utils.CanTileMove));

            // spawn new items on top of board
            var position = new Vector2(col, numRow);
            // (col, numRow) is just above the top row, so its move step counts the gaps still open
            // at the top. This loop ends only because MoveTilesDown updates the grid before it
            // animates.
            while (GetMoveStep(position) > 0)
            {
                var tile = SpawnNewItem(morePositions[col]);
                MoveTilesDown(tile.ToList());
                morePositions[col] += Vector2.up;
                hasNewTile = true;
            }
        }

        for (int col = 0; col < numCol; col++)
        {
            // check free up and free side move
            var tiles = TileUtils.GetTilesInCol(col).FindAll(Utils.CanTileMove);
            foreach (var tile in tiles)
            {
                // A tile on row 0 has nothing below it to slide into.
                if (tile.position.y <= 0) continue;
                var around = TileUtils.GetAroundPositions(tile.position);
                // If the cell directly below can be filled, the vertical drop handles it instead.
                if (Utils.CanBeFilled(around[7])) continue;

                Vector2? target = null;
                // around[6] is below-left and around[3] is left. The tile slides only if the left
                // neighbour cannot move, because otherwise that neighbour would fall into the gap
                // itself. The right side (8 and 5) is tried second.
                if (Utils.CanBeFilled(around[6]) && TileUtils.IsInBoard(around[6]) && !Utils.CanTileMove(GetTile(around[3])))
                {
                    target = around[6];
                }
                else if (Utils.CanBeFilled(around[8]) && TileUtils.IsInBoard(around[8]) && !Utils.CanTileMove(GetTile(around[5])))
                {
                    target = around[8];
                }

                if (target != null)
                {
                    // The grid changes before the animation, so later checks in this loop see the
                    // new layout.
                    RemoveTileFromAll(tile.position);
                    AddTile2Position(tile, target.Value);
                    DoMoveTiles(tile.ToList(), target.Value);
                    hasNewTile = true;
                }
            }
        }

        if (hasNewTile)
        {
            DoUpdateRegion();
        }
    }

    /// <summary>
    /// Each tile moves down by its GetMoveStep. Grid entries move before the animation, so the next
    /// tile in the list sees the cell just freed.
    /// </summary>
    private bool MoveTilesDown(List<Tile> tiles)
    {
        var hasNewTile = false;
        foreach (var tile in tiles)
        {
            var step = GetMoveStep(tile.position);
            if (step == 0) continue;

            RemoveTileFromAll(tile);

            var moveTo = tile.position - Vector2.up * step;
            AddTile2Position(tile, moveTo);
            DoMoveTiles(tile.ToList(), moveTo);

            hasNewTile = true;
        }

        return hasNewTile;
    }

    private void DoMoveTiles(List<Tile> tiles, Vector2 moveTo, float delay = 0f)
    {
        int count = 0;
        foreach (var tile in tiles)
        {
            movingTiles.Add(tile);
            // The start of each tile is staggered by delay × its index. With the default delay of
            // 0, all tiles start together.
            tile.MoveTo(GetWorldPos(moveTo), delay: delay * count);
            count++;
        }
    }

    /// <summary>
    /// Scans downward from the row below and stops at the first cell that cannot be passed. It
    /// keeps the lowest fillable row found and returns the distance to it. Example: a tile at y = 5
    /// with rows 4 and 3 fillable and row 2 not passable returns 5 − 3 = 2.
    /// </summary>
    private int GetMoveStep(Vector2 position)
    {
        float? lowestFillableRow = null;
        for (float row = position.y - 1; row >= 0; row--)
        {
            Vector2 pos = new Vector2(position.x, row);
            if (!Utils.CanBePassed(pos))
            {
                break;
            }
            if (Utils.CanBeFilled(pos))
            {
                lowestFillableRow = row;
            }
        }

        return lowestFillableRow.HasValue ? (int)(position.y - lowestFillableRow.Value) : 0;
    }

    /// <summary>
    /// FindMatch also creates special tiles as a side effect. With no match, a check coming from a
    /// swap returns false so that Swap can undo the move. Any other check goes to OnNoMatch.
    /// </summary>
    private bool CheckMatch(bool checkOnSwap = false)
    {
        List<Tile> matchedTiles = FindMatch();
        if (matchedTiles.Count > 0)
        {
            Sound.instance.Play(Sound.Others.Match3);
            // A thunder sets the longer 0.4 second delay, which takes priority over the 0.3 second
            // fire delay.
            float delay = hasThunderExplode ? 0.4f : (hasFireExplode ? 0.3f : 0f);
            if (hasThunderExplode) Sound.instance.Play(Sound.Others.Thunder);
            if (hasFireExplode) Sound.instance.Play(Sound.Others.Bomb);
            RemoveTiles(matchedTiles, delay);
        }
        else if (!checkOnSwap)
        {
            OnNoMatch();
        }

        // The flags are reset after each check so that their effects apply only to this round of
        // removal.
        hasThunderExplode = hasFireExplode = false;

        return matchedTiles.Count > 0;
    }

    private void CheckFreeStars()
    {
        var hasNewTile = false;
        // Runs backwards because collected stars are removed by index.
        for (int i = currentStars.Count - 1; i >= 0; i--)
        {
            var star = (Star)currentStars[i];
            if (IsBottom(star.position))
            {
                // The star flies to its mission's icon, leaves the grid and adds one to the
                // mission's progress.
                var target = missions.Find(x => x.itemID == star.starType);
                star.transform.SetParent(headerRegion);
                star.MoveToHeader(target.imagePosition);
                RemoveTileFromAll(star.position);
                target.Current++;
                currentStars.RemoveAt(i);

                Sound.instance.Play(Sound.Others.CollectStar);
                hasNewTile = true;
            }
        }

        if (hasNewTile)
        {
            // Collecting a star leaves a gap, so the board refills again, and that refill ends
            // back here.
            UpdateRegion();
        }
        else
        {
            OnCheckFreeStarComplete();
        }
    }

    public bool IsInteractable()
    {
        return !swapping && !isBusy;
    }

    #region Utils
    /// <summary>
    /// The inverse of GetWorldPos, rounded to the nearest cell and ignoring the 0.065 margin.
    /// Example: a touch 1.79 right of the origin gives (1.79 − 0.345) / 0.69 ≈ 2.09, which rounds
    /// to column 2. Touches off the board give positions where GetTile returns null.
    /// </summary>
    public Vector2 GetTilePosition(Vector3 touchPos)
    {
        var position = new Vector2(Mathf.RoundToInt((touchPos.x - this.transform.position.x - TILE_SIZE / 2) / TILE_SIZE),
                                    Mathf.RoundToInt((touchPos.y - this.transform.position.y - TILE_SIZE / 2) / TILE_SIZE));
        return position;
    }

    /// <summary>
    /// Hides any hint shake, tweens the two tiles for 0.3 seconds, then exchanges their grid
    /// entries. A lava tile swapped with a normal tile fires ExplodeLava instead of a match check.
    /// Otherwise, a swap with no match is played back with undoIfNotMatch false, so the undo
    /// neither repeats nor costs a move.
    /// </summary>
    public IEnumerator Swap(Tile tileA, Tile tileB, bool undoIfNotMatch = true)
    {
        swapping = true;
        ShakeTiles(false);
        if (undoIfNotMatch)
        {
            // Only player swaps are recorded, so that CreateSpecialTile places the special tile on
            // the moved tile.
            swappingTiles.Add(tileA);
            swappingTiles.Add(tileB);
        }

        var targetA = tileB.transform.position;
        var targetB = tileA.transform.position;
        iTween.MoveTo(tileA.gameObject, targetA, 0.3f);
        iTween.MoveTo(tileB.gameObject, targetB, 0.3f);
        yield return new WaitForSeconds(0.3f);

        var posA = tileA.position;
        var posB = tileB.position;
        // Only the top tile of each cell changes places. Lower layers stay where they are.
        RemoveTileFromAll(posA);
        RemoveTileFromAll(posB);
        AddTile2Position(tileA, posB);
        AddTile2Position(tileB, posA);
        swapping = false;

        var lava = (Utils.IsLavaTile(tileA) ? tileA : (Utils.IsLavaTile(tileB) ? tileB : null));
        var theOther = (Utils.IsLavaTile(tileA) ? tileB : tileA);
        if (lava != null && Utils.IsNormalTile(theOther))
        {
            undoIfNotMatch = false;
            StartCoroutine(ExplodeLava(lava, theOther));
            OnMoveUsed();
        }

        if (undoIfNotMatch)
        {
            if (!CheckMatch(true))
            {
                Sound.instance.Play(Sound.Others.NotSwap);
                StartCoroutine(Swap(tileB, tileA, false));
            }
            else
            {
                OnMoveUsed();
            }
        }
    }

    public Tile GetTile(Vector2 pos)
    {
        // Returns the top of the stack, or null when the cell has no stack.
        return allTiles.ContainsKey(pos) ? allTiles[pos][allTiles[pos].Count - 1] : null;
    }

    public List<Tile> GetTiles(Vector2 pos)
    {
        // Returns the live stack, so changes made through it affect the board directly.
        return allTiles.ContainsKey(pos) ? allTiles[pos] : null;
    }

    /// <summary>
    /// Passes the top tile of every cell, in row-major order from the bottom row. Empty cells pass
    /// null, which is why the callers' predicates check for null.
    /// </summary>
    public List<Tile> GetCoverTiles(Predicate<Tile> take)
    {
        List<Tile> arr = new List<Tile>();
        for (var row = 0; row < numRow; row++)
        {
            for (var col = 0; col < numCol; col++)
            {
                var position = new Vector2(col, row);
                var tile = GetTile(position);
                if (take(tile))
                {
                    arr.Add(tile);
                }
            }
        }
        return arr;
    }

    public List<Tile> GetAllTiles()
    {
        // Includes every layer: backplanes, ice and covered tiles as well as top tiles.
        List<Tile> all = new List<Tile>();
        foreach (var item in allTiles.Values)
        {
            all.AddRange(item);
        }
        return all;
    }

    /// <summary>
    /// The insertion index is count + sortingOrder, clamped to at least 0. If the cell has ice, the
    /// order is forced to -1 so the ice stays on top. Example: the stack [backplane, ice] inserts
    /// at 1 and becomes [backplane, tile, ice]. With -1 and no ice, [normal] becomes [special,
    /// normal], so removing the matched top later reveals the special tile.
    /// </summary>
    private void AddTile2Position(Tile tile, Vector2 position, int sortingOrder = 0)
    {
        tile.position = position;
        var arr = GetTiles(position);
        if (arr == null)
        {
            arr = new List<Tile>();
        }

        var ice = arr.Find(Utils.IsIceTile);
        if (ice != null)
        {
            sortingOrder = -1;
        }

        sortingOrder = Mathf.Max(0, arr.Count + sortingOrder);
        arr.Insert(sortingOrder, tile);

        // Writes the list back, which is needed when the list was just created.
        allTiles[position] = arr;
    }

    private void RemoveTile(Tile tile)
    {
        if (Utils.IsBackplaneTile(tile))
        {
            var backplane = (Backplane)tile;
            backplane.transform.SetParent(flyingRegion);
            backplane.Remove();
            // Removing a level-0 backplane counts toward the first mission when that mission's
            // type is Coin.
            if (backplane.backplaneType == 0 && missions[0].missionType == Mission.Type.Coin)
            {
                missions[0].Current++;
            }
        }
        else if (tile != null)
        {
            Instantiate(MonoUtils.instance.GetExplosion(tile.type), tile.transform.position, Quaternion.identity);
            tile.Destroy();
        }
    }

    /// <summary>
    /// Removes the top tile by default, or the tile at a given index. A stack left empty removes
    /// its key, which keeps GetTile's null case valid.
    /// </summary>
    private void RemoveTileFromAll(Vector2 position, int? index = null)
    {
        var arr = GetTiles(position);
        if (arr != null)
        {
            var target = index == null ? arr.Count - 1 : index.Value;
            var tile = arr[target];
            arr.Remove(tile);
            if (arr.Count == 0)
            {
                allTiles.Remove(position);
            }
            else
            {
                allTiles[position] = arr;
            }
        }
    }

    /// <summary>
    /// Removes this tile object from its own cell. Nothing happens if the tile is not in that
    /// cell's stack.
    /// </summary>
    private void RemoveTileFromAll(Tile tile)
    {
        var arr = GetTiles(tile.position);
        var index = arr.IndexOf(tile);

        if (index != -1)
        {
            RemoveTileFromAll(tile.position, index);
        }
    }

    private Tile RemoveBackplane(Vector2 position)
    {
        var arr = GetTiles(position);
        if (arr != null)
        {
            var backplane = GetBackplane(arr);
            if (backplane == null) return null;
            RemoveTileFromAll(backplane);
            return backplane;
        }
        return null;
    }

    private Tile GetBackplane(List<Tile> stack)
    {
        var backplanes = stack.FindAll(Utils.IsBackplaneTile);
        if (backplanes.Count == 0)
        {
            return null;
        }
        // The last backplane in the list is the highest layer, so it is peeled first.
        return backplanes[backplanes.Count - 1];
    }
    #endregion Utils

    #region Match
    /// <summary>
    /// Picks the swapped tile if it is part of the match, otherwise the middle tile (index 2 for a
    /// run of 4). Runs of 5 or more make lava. Runs of 4 make a thunder. Runs of 3 make a fire only
    /// where they cross another run of exactly 3. The new tile goes under the matched tile, which
    /// is removed right after.
    /// </summary>
    private void CreateSpecialTile(List<Tile> match, bool isHorizontal)
    {
        // see which tile to apply special tile
        List<Tile> commonTile = match.Intersect(swappingTiles).ToList();
        Tile tile;
        if (commonTile.Count == 0)
        {
            int middle = match.Count / 2;
            tile = match[middle];
        }
        else
        {
            tile = commonTile[0];
        }

        if (Utils.IsThunderTile(tile) || Utils.IsLavaTile(tile) || Utils.IsFireTile(tile))
        {
            return;
        }

        var sameLocationTiles = GetTiles(tile.position);
        // A fire already placed under this tile earlier in the same pass sits second from the top,
        // so the crossing pass does not add another special tile.
        if (sameLocationTiles.Count >= 2 && Utils.IsFireTile(sameLocationTiles[sameLocationTiles.Count - 2]))
        {
            return;
        }

        if (match.Count >= 5)
        {
            var lava = SpawnItem("e", tile.position, -1);
            GrowTile(lava);
        }
        else if (match.Count == 4)
        {
            var type = (int)tile.type;
            // A horizontal run passes "1", which SpawnItem reads as not horizontal, so the
            // thunder's direction is the opposite of the run's.
            var thunder = SpawnItem("t" + type + (isHorizontal ? "1" : "0"), tile.position, -1);
            GrowTile(thunder);
        }
        else
        {
            var row = (int)tile.position.y;
            var col = (int)tile.position.x;
            // A row match is checked against the tile's column, and a column match against its
            // row. Example: a row run at (2,4), (3,4), (4,4) and a column run at (3,3), (3,4),
            // (3,5) give a fire under (3,4).
            var target = isHorizontal ? FindMatch(TileUtils.GetPositionsInCol(col)) : FindMatch(TileUtils.GetPositionsInRow(row));
            foreach (var item in target)
            {
                if (item.Contains(tile) && item.Count == 3)
                {
                    var type = (int)tile.type;
                    SpawnItem("f" + type, tile.position, -1);
                    break;
                }
            }
        }
    }

    private void GrowTile(Tile tile)
    {
        tile.transform.localScale = Vector3.zero;
        iTween.ScaleTo(tile.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.1f));
    }

    /// <summary>
    /// Returns the run plus every tile destroyed by the thunders and fires inside it. The flags are
    /// combined with |= so that any run in this FindMatch pass turns on the delay and the sound.
    /// </summary>
    private List<Tile> MatchSpecialTile(List<Tile> match, bool isHorizontal)
    {
        List<Tile> extraTiles = new List<Tile>();

        extraTiles.AddRange(match);

        var thunders = match.FindAll(Utils.IsThunderTile);
        hasThunderExplode |= thunders.Count > 0;
        foreach (var thunder in thunders)
        {
            var tilesExplodedByThunder = GetTilesExplodedByThunder((Thunder)thunder);
            extraTiles.AddRange(tilesExplodedByThunder);
        }

        var fires = match.FindAll(Utils.IsFireTile);
        hasFireExplode |= fires.Count > 0;
        foreach (var fire in fires)
        {
            var tilesExplodedByFire = GetTilesExplodedByFire(fire);
            extraTiles.AddRange(tilesExplodedByFire);
        }

        return extraTiles;
    }

    /// <summary>
    /// Takes the whole row or column, keeps the tiles that can be exploded and plays the bolt from
    /// the first to the last of them. Any other thunder in that line adds its own line recursively.
    /// </summary>
    private List<Tile> GetTilesExplodedByThunder(Thunder thunderTile)
    {
        List<Tile> tiles = new List<Tile>();
        var target = thunderTile.isHorizontal ? TileUtils.GetTilesInRow((int)thunderTile.position.y) : TileUtils.GetTilesInCol((int)thunderTile.position.x);
        target = target.FindAll(Utils.CanBeExploded);
        thunderTile.Explode(target[0], target[target.Count - 1]);
        thunderTile.hasThunder = false;
        tiles.AddRange(target);

        var thunders = target.FindAll(x => Utils.IsThunderTile(x) && x != thunderTile);
        foreach (var item in thunders)
        {
            tiles.AddRange(GetTilesExplodedByThunder((Thunder)item));
        }
        return tiles;
    }

    private List<Tile> GetTilesExplodedByFire(Tile fireTile)
    {
        return TileUtils.GetAroundTiles(fireTile.position).FindAll(Utils.CanBeExploded);
    }

    private List<Tile> FindMatch()
    {
        List<Tile> extraTiles = new List<Tile>();

        // Rows are scanned before columns. A tile in both a row run and a column run appears twice
        // until Distinct at the end removes the duplicate.
        for (var row = 0; row < numRow; row++)
        {
            var matchAlongRow = FindMatch(TileUtils.GetPositionsInRow(row));
            foreach (var match in matchAlongRow)
            {
                CreateSpecialTile(match, true);
                var result = MatchSpecialTile(match, true);
                extraTiles.AddRange(result.FindAll(x => x.status == Tile.Status.Normal));
            }
        }

        for (var col = 0; col < numCol; col++)
        {
            var matchAlongCol = FindMatch(TileUtils.GetPositionsInCol(col));

            foreach (var match in matchAlongCol)
            {
                CreateSpecialTile(match, false);
                var result = MatchSpecialTile(match, false);
                extraTiles.AddRange(result.FindAll(x => x.status == Tile.Status.Normal));
            }
        }

        swappingTiles.Clear();
        return extraTiles.Distinct().ToList();
    }

    /// <summary>
    /// Scans in a single pass. A null cell or a change of type closes the current run, which is
    /// kept if it has 3 or more tiles. A run that reaches the last position is kept there. Example:
    /// A A A B B yields [A, A, A], and the final B B is dropped.
    /// </summary>
    private List<List<Tile>> FindMatch(List<Vector2> positions)
    {
        var length = 1;
        List<List<Tile>> match = new List<List<Tile>>();
        List<Tile> item = new List<Tile>();
        item.Add(GetTile(positions[0]));
        for (int i = 1; i < positions.Count; i++)
        {
            Tile prevTile = GetTile(positions[i - 1]);
            Tile currTile = GetTile(positions[i]);
            if (prevTile == null || currTile == null || currTile.type != prevTile.type)
            {
                if (length >= 3)
                {
                    match.Add(item);
                }
                item = new List<Tile>();
                length = 0;
            }

            if (Utils.CanTileBeMatched(currTile))
            {
                length++;
                item.Add(currTile);
            }

            if (length >= 3 && i == positions.Count - 1)
            {
                match.Add(item);
            }
        }
        return match;
    }

    /// <summary>
    /// A lava tile next to any tile it can swap with always counts as a move, and it becomes the
    /// hint. Otherwise the search looks for pairs along rows and then along columns.
    /// </summary>
    private bool FindAvailableMove()
    {
        if (lavas.Count > 0)
        {
            foreach (var lava in lavas)
            {
                var tiles = TileUtils.GetAround4Tiles(lava.position).FindAll(x => x != null);
                foreach (var tile in tiles)
                {
                    if (Utils.CanBeSwapped(lava, tile))
                    {
                        swappableTile = lava;
                        return true;
                    }
                }
            }
        }

        for (var row = 0; row < numRow; row++)
        {
            if (CheckAvailableMove(TileUtils.GetPositionsInRow(row)))
            {
                return true;
            }
        }

        for (var col = 0; col < numCol; col++)
        {
            if (CheckAvailableMove(TileUtils.GetPositionsInCol(col)))
            {
                return true;
            }
        }
        return false;
    }

    private bool CheckAvailableMove(List<Vector2> positions)
    {
        for (int i = 0; i < positions.Count; i++)
        {
            // For each matchable tile, checks the partner one cell back (an adjacent pair) and two
            // cells back (a pair with a gap).
            var prevPrevTile = i >= 2 ? GetTile(positions[i - 2]) : null;
            var prevTile = i >= 1 ? GetTile(positions[i - 1]) : null;
            var currTile = GetTile(positions[i]);
            if (!Utils.CanTileBeMatched(currTile)) continue;

            if (prevTile != null && currTile.type == prevTile.type)
            { // 1 2 1 -> 11 . 2
                if (CheckAvailableMove(prevTile, currTile))
                {
                    return true;
                }
            }
            if (prevPrevTile != null && currTile.type == prevPrevTile.type)
            { // 1 2 3 -> 2 3 1
                if (CheckAvailableMove(prevPrevTile, currTile))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Lists the swaps that would complete three in a row. For an adjacent pair, the cell beyond
    /// either end could take a same-type tile from straight ahead or from either side. For a pair
    /// with a gap, the middle cell could take one from either side. The swap must be allowed and
    /// the incoming tile must have the pair's type. Example: a pair at (2,4) and (3,4) tests (4,4)
    /// against (5,4), (4,5) and (4,3).
    /// </summary>
    private bool CheckAvailableMove(Tile tileA, Tile tileB)
    {
        var dirVector = tileB.position - tileA.position;
        // (0,1) or (1,0)
        var rotationVector = dirVector.normalized == Vector2.up ? Vector2.right : Vector2.up;
        var distance = dirVector.magnitude;

        List<Vector2[]> checkPos = new List<Vector2[]>();

        if (distance == 1) // those are adjacent pos
        {
            var forwardPos = tileB.position + dirVector;
            var backwardPos = tileA.position - dirVector;

            checkPos.Add(new[] {
                forwardPos, forwardPos + dirVector
            });
            checkPos.Add(new[] {
                forwardPos, forwardPos + rotationVector
            });
            checkPos.Add(new[] {
                forwardPos, forwardPos - rotationVector
            });

            checkPos.Add(new[] {
                backwardPos, backwardPos - dirVector
            });
            checkPos.Add(new[] {
                backwardPos, backwardPos + rotationVector
            });
            checkPos.Add(new[] {
                backwardPos, backwardPos - rotationVector
            });
        }
        else if (distance == 2) // those tiles have a pos in between
        {
            var middlePos = (tileA.position + tileB.position) / 2;

            checkPos.Add(new[] {
                middlePos, middlePos + rotationVector
            });
            checkPos.Add(new[] {
                middlePos, middlePos - rotationVector
            });
        }

        foreach (var i in checkPos)
        {
            if (Utils.CanBeSwapped(GetTile(i[0]), GetTile(i[1])))
            {
                if (tileA.type == GetTile(i[1]).type)
                {
                    // Stores the two cells of the swap so that ShakeTiles can hint them.
                    swappableTiles = TileUtils.GetTiles(i.ToList());
                    return true;
                }
            }
        }
        return false;
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
    }


    private void OnMissionComplete(Mission mission)
    {
        // Every mission must report completion before the flag is set.
        var completed = missions.FindAll(x => x.isCompleted);
        if (completed.Count == missions.Count)
        {
            missionComplete = true;
        }
    }

    private IEnumerator ReplaceTileByThunder(Tile selectedTile)
    {
        // The wait matches the 0.6 second flight of the bonus-move effect in OnLevelComplete.
        yield return new WaitForSeconds(0.6f);
        // The tile leaves the grid first, so the thunder spawned next becomes the cell's top tile.
        RemoveTileFromAll(selectedTile);
        var type = (int)selectedTile.type;
        // Random.Range(0, 2) gives 0 or 1, which picks the thunder's direction.
        var tile = SpawnItem("t" + type + UnityEngine.Random.Range(0, 2), selectedTile.position);
        selectedTile.Destroy();
        GrowTile(tile);
    }
    #endregion Match

    #region BoostUp
    /// <summary>
    /// In the final-try phase, each remaining move, or each 5 seconds, turns a random normal tile
    /// into a thunder. One thunder or fire is then set off. Its refill ends in CheckMatch, then
    /// OnNoMatch, which comes back here because the limit is spent, until no special tiles remain.
    /// Only then is the score checked and a result shown.
    /// </summary>
    public IEnumerator OnLevelComplete()
    {
        isBusy = true;
        var hasMove = false;
        if ((limitType == LimitType.Move && numMove.Number > 0) || (limitType == LimitType.Time && timer.timeValue > 0))
        {
            finalTry.SetTrigger("fade_in_out");
        }
        while ((limitType == LimitType.Move && numMove.Number > 0) || (limitType == LimitType.Time && timer.timeValue > 0))
        {
            hasMove = true;
            var bonusMove = Instantiate(MonoUtils.instance.bonusMove, numMove.transform.position, Quaternion.identity);
            // The hasThunder filter keeps a tile already chosen, but not yet replaced, from being
            // chosen again.
            var tiles = GetCoverTiles(x => x != null && Utils.IsNormalTile(x) && !x.hasThunder).ToArray();
            if (tiles.Length == 0)
            {
                break;
            }
            var selectTile = CUtils.GetRandom(tiles);
            selectTile.hasThunder = true;
            StartCoroutine(ReplaceTileByThunder(selectTile));
            iTween.MoveTo(bonusMove, selectTile.transform.position, 0.6f);
            if (limitType == LimitType.Move)
            {
                numMove.Number--;
            }
            else
            {
                timer.SetTime(timer.timeValue - 5);
            }
            yield return new WaitForSeconds(0.2f);
        }

        // The 1.5 second wait covers the pending 0.6 second replacements and the bonus-move
        // tweens.
        yield return new WaitForSeconds(hasMove ? 1.5f : 0.2f);
        var thunders = GetCoverTiles(x => x != null && Utils.IsThunderTile(x));
        var fires = GetCoverTiles(x => x != null && Utils.IsFireTile(x));
        if (thunders.Count > 0)
        {
            // Only the first special tile is set off. Any others go off in later passes of the
            // loop.
            var explodedTiles = GetTilesExplodedByThunder((Thunder)thunders[0]);
            Sound.instance.Play(Sound.Others.Thunder);
            RemoveTiles(explodedTiles.Distinct().ToList());
        }
        else if (fires.Count > 0)
        {
            var explodedTiles = GetTilesExplodedByFire(fires[0]);
            Sound.instance.Play(Sound.Others.Bomb);
            RemoveTiles(explodedTiles.Distinct().ToList());
        }
        else
        {
            var winScore = int.Parse(GameState.LoadedLevelNode["points"].Value.Trim());
            scoreComplete = score.Number >= winScore;
            if (scoreComplete && missionComplete)
            {
                ShowEndLevel();
            }
            else
            {
                ShowBuyMove();
            }
        }
    }

    private void ShowEndLevel()
    {
        var dialog = (EndLevelDialog)DialogController.instance.GetDialog(DialogType.EndLevel);
        // The star count comes from the progress bar, whose maximum is twice the win score.
        var stars = progress.MaxReachTarget();
        var levelNumber = LevelController.GetCurrentLevel();
        dialog.SetInfo(levelNumber, stars, missionComplete, scoreComplete, missions);
        DialogController.instance.ShowDialog(dialog, DialogShow.REPLACE_CURRENT);

        if (scoreComplete && missionComplete)
        {
            Sound.instance.Play(Sound.Others.Complete);
        }
        else
        {
            Sound.instance.Play(Sound.Others.Fail);
        }
    }

    /// <summary>
    /// Giving up shows the end dialog. Playing on with a balance of at least 5 asks for
    /// confirmation. Confirming debits 5, sets moves to 5 or the time to 30 seconds, clears isBusy
    /// and runs OnNoMatch to give a hint or reshuffle. A lower balance opens the shop on top of the
    /// current dialog.
    /// </summary>
    private void ShowBuyMove()
    {
        Action onGiveUpAct = () =>
        {
            ShowEndLevel();
        };

        var dialog = (BuyMoveDialog)DialogController.instance.GetDialog(DialogType.BuyMoves);
        dialog.UpdateInfo(limitType);
        Action onPlayOn = () =>
        {
            if (CurrencyController.GetBalance() >= 5)
            {
                Action yes = () =>
                {
                    CurrencyController.DebitBalance(5);
                    isBusy = false;
                    if (limitType == LimitType.Move){
                        numMove.Number = 5;
                    }
                    else{
                        timer.SetTime(30);
                        timer.Run();
                    }
                    OnNoMatch();
                };
                DialogController.instance.ShowYesNoDialog(string.Empty, (limitType == LimitType.Move) ? "Buy 5 moves with 5 rubies!" : "Buy more 30 seconds with 5 rubies!", yes, onGiveUpAct, DialogShow.REPLACE_CURRENT);
            }
            else
            {
                DialogController.instance.ShowDialog(DialogType.Shop, DialogShow.STACK);
            }
        };

        dialog.onGiveUp = onGiveUpAct;
        dialog.onPlayOn = onPlayOn;

        DialogController.instance.ShowDialog(dialog, DialogShow.REPLACE_CURRENT);
    }
    #endregion BoostUp

    #region Score
    private void PlusScore(List<Tile> tiles)
    {
        // score calculation
        var times = Mathf.Clamp(tiles.Count - 3 + 1, 1, 9);
        // The multiplier is count − 2, clamped to 1..9. Example: 3 tiles give 3 × 10 = 30, 5 tiles
        // give 5 × 30 = 150, and 11 or more tiles reach 90 per tile.
        var scorePerTile = times * 10;

        ShowScore(tiles, tiles.Count * scorePerTile);
        OnScoreChanged(tiles.Count * scorePerTile);
    }

    private void ShowScore(List<Tile> tiles, int score)
    {
        // Positions are copied now, because the tiles may be destroyed before the 0.35 second
        // callback runs.
        List<Vector3> positions = tiles.Select(x => x.transform.position).ToList();
        Vector3 centerPos = Vector3.zero;
        Timer.Schedule(this, 0.35f, () =>
        {
            foreach (var pos in positions)
            {
                centerPos += pos;
            }

            // The popup appears at the centroid of the removed tiles, coloured by the first tile's
            // type.
            centerPos /= positions.Count;

            var obj = Instantiate(MonoUtils.instance.score, centerPos + Vector3.up * 0.3f, Quaternion.identity);
            obj.transform.SetParent(scoreRegion);
            obj.transform.localScale = Vector3.one;
            obj.UpdateColor((int)tiles[0].type);
            obj.transform.GetChild(0).GetComponent<Text>().text = score.ToString();
        });
    }

    private void OnScoreChanged(int value)
    {
        score.Number += value;
        progress.Current += value;
    }

    private void OnMoveUsed()
    {
        // Only move mode counts here. Time mode reaches its limit through the timer's countdown
        // event.
        if (limitType == LimitType.Move)
        {
            if (numMove.Number > 0)
            {
                numMove.Number--;
            }

            if (numMove.Number == 0)
            {
                OnReachLimit();
            }
        }
    }

    private void OnReachLimit()
    {
        // If a cascade is running, it ends in CheckMatch and OnNoMatch on its own. Otherwise
        // CheckMatch runs now, and without a match it leads to OnNoMatch, which ends the level
        // because the limit is spent.
        if (IsInteractable())
        {
            CheckMatch();
        }
    }
    #endregion Score

    #region MoveCallback
    private void OnMovingComplete(Tile tile)
    {

    }

    /// <summary>
    /// Removes every top tile of the swapped tile's type, one every 0.15 seconds with a lightning
    /// effect. Each removal skips the refill, and one UpdateRegion follows after 0.5 seconds.
    /// isBusy blocks input for the whole sequence.
    /// </summary>
    private IEnumerator ExplodeLava(Tile lava, Tile theOther)
    {
        isBusy = true;
        // The targets are captured before any removal. A tile that Utils.IsAlive rejects by the
        // time its turn comes is skipped.
        var explodeTiles = GetCoverTiles(x => x != null && x.type == theOther.type);
        lavas.Remove(lava);
        RemoveTiles(lava.ToList(), postRemove: false);
        foreach (var e in explodeTiles)
        {
            if (!Utils.IsAlive(e)) continue;

            Sound.instance.Play(Sound.Others.Lightning);
            Instantiate(MonoUtils.instance.lightning, e.transform.position, Quaternion.identity);
            yield return new WaitForSeconds(0.15f);
            RemoveTiles(e.ToList(), postRemove: false);
        }

        yield return new WaitForSeconds(0.5f);
        UpdateRegion();
    }

    /// <summary>
    /// Ends the level when all missions and the score are complete, or when moves or time are
    /// spent. Otherwise a new showID cancels any older hint. If a move exists, a hint is scheduled.
    /// If not, normal tiles shrink over 1 second and are recoloured 1.2 seconds later.
    /// </summary>
    private void OnNoMatch()
    {
        var winScore = int.Parse(GameState.LoadedLevelNode["points"].Value.Trim());
        scoreComplete = score.Number >= winScore;
        if ((missionComplete && scoreComplete) ||
            (limitType == LimitType.Move && numMove.Number == 0) ||
            (limitType == LimitType.Time && timer.timeValue == 0))
        {
            StartCoroutine(OnLevelComplete());
        }
        else
        {
            showID = CUtils.GetCurrentTime();
            swappableTile = null;
            swappableTiles = null;
            if (FindAvailableMove())
            {
                StartCoroutine(ShowMatch(showID));
            }
            else
            {
                isBusy = true;
                noFindMatch.SetTrigger("fade_in_out");
                Timer.Schedule(this, 0.5f, () =>
                {
                    replaceTiles = GetAllTiles().FindAll(Utils.IsNormalTile);
                    foreach (var replaceTile in replaceTiles)
                    {
                        iTween.ScaleTo(replaceTile.gameObject, iTween.Hash("scale", Vector3.zero, "time", 1f));
                    }

                    Timer.Schedule(this, 1.2f, ReplaceTiles);
                });
            }
        }
    }

    private IEnumerator ShowMatch(double id)
    {
        // The hint appears only after 4 idle seconds, and only if no newer OnNoMatch has run and
        // input is still allowed.
        yield return new WaitForSeconds(4);
        if (showID != id || !IsInteractable()) yield break;
        ShakeTiles(true);
    }

    private void ShakeTiles(bool on)
    {
        // A lava hint takes priority over a swap-pair hint.
        if (swappableTile != null)
        {
            swappableTile.GetComponent<Animator>().SetBool("shake", on);
        }
        else if (swappableTiles != null && swappableTiles.Count >= 2 && swappableTiles[0] != null && swappableTiles[1] != null)
        {
            swappableTiles[0].GetComponent<Animator>().SetBool("shake", on);
            swappableTiles[1].GetComponent<Animator>().SetBool("shake", on);
        }
    }

    private void ChangeColor(Tile tile, bool on)
    {
        tile.GetComponent<Animator>().SetBool("change_color", on);
    }

    /// <summary>
    /// Recolours each normal, non-special tile with the same random scheme as the refill, without
    /// the three-in-a-row guard used at load. OnReplaceComplete then runs CheckMatch, which clears
    /// any match formed. With no match, it goes to OnNoMatch, which shuffles again if no move
    /// exists.
    /// </summary>
    private void ReplaceTiles()
    {
        for (var i = 0; i < replaceTiles.Count; i++)
        {
            var tile = replaceTiles[i];
            if (Utils.IsNormalTile(tile) && !Utils.IsSpecialTile(tile))
            {
                int type = UnityEngine.Random.Range(0, randomMaxType);
                type = (type + randomPlus) % MAX_NORMAL_TILE;
                (tile as NormalTile).SetType(type);
            }

            tile.transform.localScale = Vector3.zero;
            iTween.ScaleTo(tile.gameObject, iTween.Hash("scale", Vector3.one, "time", 1f, "easetype", iTween.EaseType.easeOutElastic));
        }
        Timer.Schedule(this, 1.2f, OnReplaceComplete);
    }

    private void OnReplaceComplete()
    {
        isBusy = false;
        CheckMatch();
    }
    #endregion MoveCallback

    #endregion Gameplay
}
