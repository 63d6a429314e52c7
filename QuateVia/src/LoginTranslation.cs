/*
 * When enabled, sets the label to the login string for a local current user, and to the logout
 * string otherwise.
 */
using TMPro;
using UnityEngine;

public class LoginTranslation : MonoBehaviour
{
    public TextMeshProUGUI tmp;

    private void OnEnable()
    {
        if(tmp != null)
        { 
            tmp.text = Language.Get(QuateVia.user.UserHandler.Instance.CurrentUser.isLocal ? "loginscreen_login" : "loginscreen_logout", "Servers");
        }
    }
}
