/*
 * Keeps an integer and its Text label in step: setting Number rewrites the label.
 */
using UnityEngine;
using UnityEngine.UI;

public class CTextNumber : MonoBehaviour
{
    private int number;

    public int Number
    {
        get { return number; }
        set
        {
            number = value;
            GetComponent<Text>().text = value.ToString();
        }
    }
}
