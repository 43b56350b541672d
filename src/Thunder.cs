using UnityEngine;

public class Thunder : Tile
{
    public bool isHorizontal;

    /// <summary>
    /// Shows the blast along the row or column, from the first tile it hits to the last.
    /// </summary>
    public void Explode(Tile first, Tile last)
    {
        var from = first.transform.position;
        var to = last.transform.position;
        var blast = Instantiate(MonoUtils.instance.lightning, (from + to) / 2, Quaternion.Euler(0, 0, isHorizontal ? 0 : 90));
        blast.transform.localScale = new Vector3((to - from).magnitude + 1, 1, 1);
    }
}
