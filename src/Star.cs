/*
 * A star tile that flies to the header in half a second, and is destroyed when iTween calls
 * OnReachHeader.
 */
using UnityEngine;

public class Star : Tile
{
    public int starType;

    public void MoveToHeader(Vector3 target)
    {
        iTween.MoveTo(gameObject, iTween.Hash("position", target, "time", 0.5f, "oncomplete", "OnReachHeader"));
    }

    private void OnReachHeader()
    {
        Destroy();
    }
}
