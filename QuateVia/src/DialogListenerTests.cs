/*
 * Tests dialog callback chaining: each listener reopens its own dialog from inside that dialog's
 * callback. The message chain ends on a count limit, while the confirm chain runs until the user
 * declines.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.UI;

public class DialogListenerTests : MonoBehaviour
{
    private int count;

    public void TestMessageDialog()
    {
        count = 0;
        MessageDialogListener();
    }

    private void MessageDialogListener()
    {
        // count is incremented before each show, so the dialogs read 1 to 5. When the callback
        // runs after the fifth, count is 5 and the chain stops.
        if (count > 4)
        {
            Debug.Log("Count: " + count + ", canceling");
            return;
        }

        MenuManager.Instance.ShowMessageDialog("DialogTest", "Test dialog " + ++count, MessageDialogListener);
    }

    public void TestConfirmDialog()
    {
        count = 0;
        ConfirmDialogListener(true);
    }

    private void ConfirmDialogListener(bool result)
    {
        if (result)
        {
            MenuManager.Instance.ShowConfirmDialog("DialogTest", "Continue showing this dialog? " + ++count,
                ConfirmDialogListener);
        }
    }
}
