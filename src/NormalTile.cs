/*
 * A coloured tile; SetType sets both its TileType and its sprite from one colour index.
 */
using UnityEngine;
using UnityEngine.UI;

public class NormalTile : Tile
{
    public Sprite[] sprites;

    public void SetType(int colour)
    {
        type = (TileType)colour;
        GetComponent<Image>().sprite = sprites[colour];
    }
}
