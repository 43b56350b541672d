/*
 * Fills the end-of-level dialog with the level result, the stars won and each mission's progress.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EndLevelDialog : Dialog
{
    public Text title;
    public Text result;
    public GameObject[] stars;

    public void SetInfo(int level, int numStars, bool missionComplete, bool scoreComplete, List<Mission> missions)
    {
        // The level counts as passed only when both the missions and the score are complete.
        var passed = missionComplete && scoreComplete;
        title.text = "LEVEL " + level + (passed ? " COMPLETE" : " FAILED");
        for (int i = 0; i < stars.Length; i++)
        {
            // With three stars and numStars 2, stars 0 and 1 show and star 2 stays hidden. On a
            // failed level, no star shows.
            stars[i].SetActive(passed && i < numStars);
        }
        result.text = "Score " + (scoreComplete ? "reached" : "not reached") + "; " +
            string.Join("; ", missions.Select((x, i) => "mission " + (i + 1) + " " + x.Current + "/" + x.missionTarget));
    }
}
