/*
 * A dialog offered when the level's move or time limit runs out. Its message follows the limit
 * type, and each button calls back whatever its opener assigned.
 */
using System;
using UnityEngine.UI;

public class BuyMoveDialog : Dialog
{
    public Text message;
    public Action onGiveUp;
    public Action onPlayOn;

    public void UpdateInfo(TileRegion.LimitType limitType)
    {
        message.text = limitType == TileRegion.LimitType.Move
            ? "Out of moves! Play on with 5 more moves for 5 rubies."
            : "Out of time! Play on with 30 more seconds for 5 rubies.";
    }

    /// <summary>
    /// Both callbacks must be assigned before a click, because neither handler checks for null.
    /// </summary>
    public void OnGiveUpClick()
    {
        onGiveUp();
    }

    public void OnPlayOnClick()
    {
        onPlayOn();
    }
}
