/*
 * A two-button question dialog that stores its callbacks and closes itself before calling the one
 * chosen.
 */
using System;
using UnityEngine.UI;

public class YesNoDialog : Dialog
{
    public Text title;
    public Text content;

    private Action onYes;
    private Action onNo;

    public void SetQuestion(string title, string content, Action onYes, Action onNo)
    {
        this.title.text = title;
        this.content.text = content;
        this.onYes = onYes;
        this.onNo = onNo;
    }

    public void OnYesClick()
    {
        // Closing first updates the controller's current dialog, so a dialog the callback opens is
        // not replaced along with this one.
        Close();
        if (onYes != null) onYes();
    }

    public void OnNoClick()
    {
        Close();
        if (onNo != null) onNo();
    }
}
