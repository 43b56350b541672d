/*
 * Holds the prefabs, sprites and effects that game code clones, reached through the static
 * instance that Awake sets. SceneBuilder fills every field before the game runs.
 */
using UnityEngine;

public class MonoUtils : MonoBehaviour
{
    public static MonoUtils instance;

    public GameObject tileBG;
    public Tile[] backplanes;
    public GameObject borderPrefab;
    public GameObject[] corners;
    public Tile tileNormal;
    public Tile tileHole;
    public Tile[] stones;
    public Tile[] stars;
    public Tile lava;
    public Tile ice;
    public Tile box;
    public Tile tileThunder;
    public Tile tileFire;
    public Sprite[] fireSprites;
    public GameObject lockCover;
    public Clock clock;
    public GameObject bonusMove;
    public CScore score;
    public GameObject lightning;
    public GameObject manaFlash;
    public GameObject[] explosions;
    public GameObject otherExplosion;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// A colour's own explosion; every other kind shares one.
    /// </summary>
    public GameObject GetExplosion(Tile.TileType type)
    {
        // With six explosions, Normal3 (index 2) gets explosions[2], while Normal7 (index 6) and
        // Hole (index 7) get otherExplosion.
        return (int)type < explosions.Length ? explosions[(int)type] : otherExplosion;
    }
}
