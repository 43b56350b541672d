using UnityEngine;
using UnityEngine.UI;

public class Ice : Tile
{
    public int iceType;
    public Sprite[] sprites;

    public void SetType(int type)
    {
        iceType = type;
        GetComponent<Image>().sprite = sprites[type];
    }

    /// <summary>
    /// The last layer goes; a thicker ice loses one layer and stays.
    /// </summary>
    public void Break()
    {
        if (iceType == 0)
        {
            Destroy();
        }
        else
        {
            SetType(iceType - 1);
        }
    }
}
