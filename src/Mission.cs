using System;
using UnityEngine;
using UnityEngine.UI;

public class Mission
{
    /// <summary>
    /// A mission's type is its index in the level's mission_target: backplanes first, then the
    /// star colours. Coin is the backplane mission under its other name.
    /// </summary>
    public enum Type { Backplane, Star1, Star2, Star3, Coin = Backplane }

    public Type missionType;
    public int missionTarget;
    public int numDistribution;
    public int itemID;
    public Text text;
    public GameObject completeCheck;
    public Vector3 imagePosition;
    public bool isCompleted;

    public event Action<Mission> onMissionComplete;

    private int current;

    /// <summary>
    /// Shows what is left of the target; reaching it completes the mission once.
    /// </summary>
    public int Current
    {
        get { return current; }
        set
        {
            current = value;
            text.text = Mathf.Max(0, missionTarget - current).ToString();
            if (!isCompleted && current >= missionTarget)
            {
                isCompleted = true;
                completeCheck.SetActive(true);
                if (onMissionComplete != null) onMissionComplete(this);
            }
        }
    }
}
