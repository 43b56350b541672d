using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CProgress : MonoBehaviour
{
    // The first star mark is the level's pass score, half of the bar.
    private static readonly float[] STAR_MARKS = { 0.5f, 0.75f, 1f };

    public int maxProgress;

    private int current;

    public int Current
    {
        get { return current; }
        set
        {
            current = value;
            GetComponent<Image>().fillAmount = maxProgress > 0 ? Mathf.Clamp((float)current / maxProgress, 0f, 1f) : 0f;
        }
    }

    public int MaxReachTarget()
    {
        return STAR_MARKS.Count(mark => current >= mark * maxProgress);
    }
}
