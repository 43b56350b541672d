/*
 * Base of every board piece. It holds the type, the lifecycle status, the grid position and the
 * special flags. MoveTo animates the tile through iTween at a fixed speed, and OnMoveEnd clears
 * isMoving before raising onMoveComplete. Destroy marks the tile Destroyed before removing its
 * object.
 */
using System;
using UnityEngine;

public class Tile : MonoBehaviour
{
    /// <summary>
    /// The six colours come first, so that a colour index casts to its type.
    /// </summary>
    public enum TileType
    {
        /// <summary>
        /// Normal to Normal7 take the values 0 to 6, which Describe prints and explosions are
        /// indexed by.
        /// </summary>
        Normal, Normal2, Normal3, Normal4, Normal5, Normal6, Normal7, Hole, Stone, Ice, Star, Lava, Backplane, Box
    }

    public enum Status { Normal, WillBeDestroyed, Destroyed }

    /// <summary>
    /// Given as "speed" to iTween, so a move's duration grows with the distance travelled.
    /// </summary>
    private const float MOVE_SPEED = 6f;

    public TileType type;
    public Status status;
    public Vector2 position;
    public bool hasThunder;
    public bool hasFire;
    public bool hasClock;
    public bool hasLock;
    public GameObject lockCover;

    public event Action<Tile> onMoveComplete;

    private bool isMoving;

    public void MoveTo(Vector3 worldPos, float delay = 0)
    {
        // isMoving stays true from this call until iTween calls OnMoveEnd by name.
        isMoving = true;
        iTween.MoveTo(gameObject, iTween.Hash("position", worldPos, "speed", MOVE_SPEED, "delay", delay, "easetype", iTween.EaseType.linear, "oncomplete", "OnMoveEnd"));
    }

    public bool IsMoving()
    {
        return isMoving;
    }

    private void OnMoveEnd()
    {
        isMoving = false;
        if (onMoveComplete != null) onMoveComplete(this);
    }

    public void Unlock()
    {
        hasLock = false;
        // Unlocking removes the separate cover object as well as the flag.
        Destroy(lockCover);
    }

    public void Destroy()
    {
        // The status is set first, so code still holding the tile sees Destroyed even before Unity
        // removes the object at the end of the frame.
        status = Status.Destroyed;
        Destroy(gameObject);
    }
}
