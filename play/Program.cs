/*
 * Runs a console session over one level. Main builds the level through Host.Start and prints the
 * board. It then reads one command per line and hands it to Run. After every command, including
 * unknown ones, it lets frames run through Host.Settle and prints the board again. Run and
 * Describe both read DialogController.instance.current, so a dialog opened by a tap changes which
 * commands are accepted and what is printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bravivio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The console host: starts a level (the first argument, 1 by default), prints the board and reads
/// commands from standard input: "X Y" taps a cell, "wait S", the open dialog's buttons (playon,
/// giveup, yes, no, close) and quit.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        var region = Host.Start(args.Length > 0 ? int.Parse(args[0]) : 1);
        Console.WriteLine(Describe(region));
        string line;
        // The session ends at end of input, when ReadLine returns null, or on a line that trims to
        // "quit".
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // The trimmed command is echoed, so the output reads as a transcript of input and
            // resulting boards.
            Console.WriteLine("> " + line.Trim());
            var result = Run(region, line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
            if (result != "") Console.WriteLine(result);
            // Settling after each command means the next board shows the state once animations
            // have finished and the board takes taps again, or once a dialog has opened.
            Host.Settle(region);
            Console.WriteLine(Describe(region));
        }
    }

    private static string Run(TileRegion region, string[] words)
    {
        int col, row;
        float seconds;
        // The dialog is read once, before dispatch. A dialog command is accepted only when the
        // open dialog has the matching type, so "yes" while a BuyMoveDialog is open falls through
        // to "unknown command".
        var dialog = DialogController.instance.current;
        // Two integers are tried first, so "3 4" taps column 3, row 4. "wait 2" fails the integer
        // parse on its first word and reaches the next branch.
        if (words.Length == 2 && int.TryParse(words[0], out col) && int.TryParse(words[1], out row))
        {
            Host.Tap(region, col, row);
        }
        else if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], out seconds))
        {
            PlayerLoop.Run(seconds);
        }
        else if (words.Length == 1 && words[0] == "close" && dialog != null)
        {
            dialog.Close();
        }
        else if (words.Length == 1 && dialog is BuyMoveDialog && (words[0] == "playon" || words[0] == "giveup"))
        {
            if (words[0] == "playon") ((BuyMoveDialog)dialog).OnPlayOnClick();
            else ((BuyMoveDialog)dialog).OnGiveUpClick();
        }
        else if (words.Length == 1 && dialog is YesNoDialog && (words[0] == "yes" || words[0] == "no"))
        {
            if (words[0] == "yes") ((YesNoDialog)dialog).OnYesClick();
            else ((YesNoDialog)dialog).OnNoClick();
        }
        else
        {
            return "unknown command";
        }
        // An empty result marks success, and Main prints nothing for it.
        return "";
    }

    public static string Describe(TileRegion region)
    {
        var text = new StringBuilder();
        // Rows are printed from the highest index down to 0, so row 0 is the bottom line. This
        // matches Host.Tap, where y grows with row.
        for (int row = region.numRow - 1; row >= 0; row--)
        {
            // The label "NN |" takes four characters and each cell takes four. This keeps the
            // column numbers printed below, after a four-space indent, aligned with the cells.
            text.Append(row.ToString().PadLeft(2) + " |");
            for (int col = 0; col < region.numCol; col++)
            {
                text.Append(Code(region.GetTiles(new Vector2(col, row))).PadLeft(4));
            }
            text.AppendLine();
        }
        text.AppendLine("    " + string.Concat(Enumerable.Range(0, region.numCol).Select(x => x.ToString().PadLeft(4))));
        text.Append(region.levelText.text + "  score " + region.score.Number);
        // The board shows remaining moves when the move counter is active, and the timer's seconds
        // otherwise.
        text.AppendLine(region.moveRegion.activeSelf ? "  moves " + region.numMove.Number : "  seconds " + region.timer.timeValue);
        for (int i = 0; i < region.missionRegion.transform.childCount; i++)
        {
            var slot = region.missionRegion.transform.GetChild(i);
            // Slots hidden for the level are skipped, but numbering still follows the slot index.
            // Children 1 and 2 are the Text and Check that SceneBuilder creates in that order.
            if (!slot.gameObject.activeSelf) continue;
            var check = slot.GetChild(2).gameObject.activeSelf ? " done" : "";
            text.AppendLine("mission " + (i + 1) + ": " + slot.GetChild(1).GetComponent<Text>().text + " left" + check);
        }
        var dialog = DialogController.instance.current;
        if (dialog != null)
        {
            // The dialog line joins every non-empty text of an active object in the dialog's
            // hierarchy. For an end-of-level dialog it adds the count of star objects that are
            // shown.
            text.AppendLine("dialog " + dialog.name + ": " + string.Join(" | ", Texts(dialog.transform).Where(x => x != ""))
                + (dialog is EndLevelDialog ? " | stars " + ((EndLevelDialog)dialog).stars.Count(x => x.activeSelf) : ""));
        }
        return text.ToString();
    }

    /// <summary>
    /// A cell's code: the colour digit, with = or | for a horizontal or vertical thunder and * for a
    /// fire; e lava, $N star, s stone, iN ice with its layers, b box, - hole, _ a backplane alone,
    /// . empty. A trailing l is a lock, a trailing ! a tile that shakes as a hint.
    /// </summary>
    private static string Code(List<Tile> tiles)
    {
        // A cell with no tile list prints ".". Otherwise only the last tile in the list is coded.
        if (tiles == null) return ".";
        var tile = tiles[tiles.Count - 1];
        string code;
        // The order of the tests matters: Ice and Star are tested by component first, and any tile
        // no test matches prints its type number. For example, a colour-2 tile with a horizontal
        // Thunder prints "2=", and a colour-0 fire tile prints "0*".
        if (tile is Ice) code = "i" + ((Ice)tile).iceType;
        else if (tile is Star) code = "$" + ((Star)tile).starType;
        else if (Utils.IsBackplaneTile(tile)) code = "_";
        else if (Utils.IsStoneTile(tile)) code = "s";
        else if (Utils.IsBoxTile(tile)) code = "b";
        else if (Utils.IsLavaTile(tile)) code = "e";
        else if (Utils.IsHoleTile(tile)) code = "-";
        else code = (int)tile.type + (Utils.IsThunderTile(tile) ? (tile is Thunder && ((Thunder)tile).isHorizontal ? "=" : "|") : "") + (Utils.IsFireTile(tile) ? "*" : "");
        // Every tile must carry an Animator, which SceneBuilder's TilePrefab adds.
        return code + (tile.hasLock ? "l" : "") + (tile.GetComponent<Animator>().GetBool("shake") ? "!" : "");
    }

    private static IEnumerable<string> Texts(Transform transform)
    {
        var text = transform.GetComponent<Text>();
        // Each object's own activeSelf decides whether its text is taken. Texts come depth-first,
        // with a parent before its children.
        var own = text == null || !transform.gameObject.activeSelf ? new string[0] : new[] { text.text };
        return own.Concat(Enumerable.Range(0, transform.childCount).SelectMany(i => Texts(transform.GetChild(i))));
    }
}
