/*
 * Tints a floating score's text by tile colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class CScore : MonoBehaviour
{
    private static readonly Color[] COLORS =
    {
        new Color(1f, 0.3f, 0.3f), new Color(1f, 0.6f, 0.2f), new Color(1f, 0.9f, 0.3f),
        new Color(0.4f, 0.9f, 0.4f), new Color(0.3f, 0.6f, 1f), new Color(0.8f, 0.4f, 1f)
    };

    public void UpdateColor(int colour)
    {
        // Colours 0 to 5 pick from the table; 6 or above gives white.
        transform.GetChild(0).GetComponent<Text>().color = colour < COLORS.Length ? COLORS[colour] : Color.white;
    }
}
