/*
 * Hides the optional download animation object on Awake, and exposes a coroutine that ends on its
 * first step without calling its listener.
 */
using UnityEngine;
using QuateVia;
using System.Collections;

public class OBBDownloader : MonoBehaviour 
{
    [SerializeField]
    private TextAsset keyFile;

    [SerializeField]
    private GameObject downloadAnim;

    private void Awake()
    {
        if (downloadAnim != null)
        {
            downloadAnim.SetActive(false);
        }
    }

    public IEnumerator DownloadOBBRoutine(BoolDelegate listener)
    {
		yield break;
    }
}
