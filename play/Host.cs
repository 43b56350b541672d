using Bravivio;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// What Unity does for the game as its host: loads the level, starts the scene, runs the frames and
/// hands the board a finger's taps.
/// </summary>
public static class Host
{
    // The board's cell size and border, as TileRegion lays it out.
    private const float TILE_SIZE = 0.69f;
    private const float BORDER = 0.065f;

    public static TileRegion Start(int level)
    {
        LevelController.currentLevel = level;
        Utils.LoadLevelJson(level);
        return Open();
    }

    /// <summary>
    /// Builds the scene for the level in GameState.LoadedLevelNode and runs frames until Start, the
    /// board's slide-in (0.67 s) and OnReady have run and the board is idle.
    /// </summary>
    public static TileRegion Open()
    {
        var region = SceneBuilder.Build();
        PlayerLoop.Run(1f);
        Settle(region);
        return region;
    }

    public static void Tap(TileRegion region, int col, int row)
    {
        Input.mousePosition = region.transform.position + new Vector3((col + 0.5f) * TILE_SIZE + BORDER, (row + 0.5f) * TILE_SIZE + BORDER);
        region.OnPointerDown(new PointerEventData());
    }

    /// <summary>
    /// Runs frames until the board takes taps again or a dialog is open.
    /// </summary>
    public static bool Settle(TileRegion region)
    {
        return PlayerLoop.RunUntil(() => region.IsInteractable() || DialogController.instance.current != null, 300f);
    }
}
