/*
 * Base dialog. Close reports to the controller before destroying itself, so a dialog stacked
 * underneath comes back.
 */
using UnityEngine;

public class Dialog : MonoBehaviour
{
    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Close()
    {
        DialogController.instance.OnDialogClosed(this);
        Destroy(gameObject);
    }
}
