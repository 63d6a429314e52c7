/*
 * Lets UI events open a URL through Application.OpenURL.
 */
using UnityEngine;

internal class OpenUrl : MonoBehaviour {
    public void OpenURL(string url) {
        Application.OpenURL(url);
    }
}
