/*
 * Creates dialogs from prefabs and tracks the one on screen in current, with hidden dialogs
 * stacked beneath it. GetDialog clones a prefab inactive under the controller, and ShowDialog then
 * either stacks or destroys whatever is on screen. Dialog.Close calls OnDialogClosed, which brings
 * back the most recently stacked dialog. Program reads current to decide which commands apply.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DialogController : MonoBehaviour
{
    public static DialogController instance;

    /// <summary>
    /// The dialog prefabs, indexed by DialogType.
    /// </summary>
    public Dialog[] baseDialogs;

    public Dialog current;

    private readonly Stack<Dialog> stacked = new Stack<Dialog>();

    void Awake()
    {
        // Game code reaches the controller only through this static field.
        instance = this;
    }

    public Dialog GetDialog(DialogType type)
    {
        // The prefab comes from the slot for its DialogType. A type whose slot is null cannot be
        // cloned.
        var dialog = Instantiate(baseDialogs[(int)type]);
        dialog.transform.SetParent(transform);
        dialog.gameObject.SetActive(false);
        return dialog;
    }

    public void ShowDialog(DialogType type, DialogShow option)
    {
        ShowDialog(GetDialog(type), option);
    }

    /// <summary>
    /// STACK hides the dialog on screen and brings it back when the new one closes; any other
    /// option closes it.
    /// </summary>
    public void ShowDialog(Dialog dialog, DialogShow option)
    {
        if (current != null)
        {
            if (option == DialogShow.STACK)
            {
                current.gameObject.SetActive(false);
                stacked.Push(current);
            }
            else
            {
                Destroy(current.gameObject);
            }
        }
        current = dialog;
        dialog.Show();
    }

    public void ShowYesNoDialog(string title, string content, Action onYes, Action onNo, DialogShow option)
    {
        var dialog = (YesNoDialog)GetDialog(DialogType.YesNo);
        dialog.SetQuestion(title, content, onYes, onNo);
        ShowDialog(dialog, option);
    }

    public void OnDialogClosed(Dialog dialog)
    {
        // Closing a dialog that is not current leaves current and the stack unchanged.
        if (dialog != current) return;
        // For example, if A is on screen and B is shown with STACK, current is B and the stack
        // holds A. When B closes, A is popped and shown again.
        current = stacked.Count > 0 ? stacked.Pop() : null;
        if (current != null) current.gameObject.SetActive(true);
    }
}
