/*
 * Builds test levels from inline rows and plays them through the host: Open seeds Random with 7,
 * turns its arguments into level JSON that SimpleJSON parses into GameState.LoadedLevelNode, and
 * returns the region Host.Open gives; the extensions read a cell, tap two cells, read a mission
 * slot's text and check tiles for the Destroyed status.
 */
using System.Linq;
using System.Text.Json;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens a level given inline through the host in play/, with Random seeded.
/// </summary>
static class Board
{
    public static TileRegion Open(string[] rows, string missions = "1", string limit = "move", int limitValue = 20, int points = 100000, int colours = 6)
    {
        UnityEngine.Random.InitState(7);
        // The rows are joined with ". " into one tile_pos string.
        GameState.LoadedLevelNode = JSON.Parse(JsonSerializer.Serialize(new
        {
            tile_pos = string.Join(". ", rows),
            mission_target = missions,
            limit_type = limit,
            limit_value = limitValue,
            points,
            random_max_type = colours
        }));
        return Host.Open();
    }

    public static Tile At(this TileRegion region, int col, int row)
    {
        return region.GetTile(new Vector2(col, row));
    }

    public static void Swap(this TileRegion region, int col1, int row1, int col2, int row2)
    {
        Host.Tap(region, col1, row1);
        Host.Tap(region, col2, row2);
    }

    public static string MissionLeft(this TileRegion region, int slot)
    {
        return region.missionRegion.transform.GetChild(slot).GetChild(1).GetComponent<Text>().text;
    }

    public static bool Gone(params Tile[] tiles)
    {
        return tiles.All(x => x.status == Tile.Status.Destroyed);
    }
}
