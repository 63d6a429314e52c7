/*
 * Shows this feather only if the player's saved progress marks its type as grown; GrowFeather
 * records the growth as critical progress and scales the feather in from zero once the progress
 * value for its type reaches 1.
 */
using Prime31.GoKitLite;
using UnityEngine;
using QuateVia.player;

public class BirdFeatherProgress : MonoBehaviour {
    public int type;

    public GameObject particleSystem;
    private bool featherGrown=false;

    void Start() {
        featherGrown = PlayerHandler.CurrentPlayer.progress.GetFromDictionary(ProgressID.BirdFeathers, type, false);
        if(featherGrown) {
            gameObject.SetActive(true);
        } else {
            gameObject.SetActive(false);
        }
    }

    public void GrowFeather() {
        if(!featherGrown) {
            if(ProgressFeedback.ProgressPercent(type) >= 1.0f) {
                PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.BirdFeathers, type, true, DataChangeImportance.Critical);

                // The authored scale is saved before zeroing so the tween can grow the feather
                // back to it over 2 seconds.
                Vector3 savedLocalScale = transform.localScale;
                gameObject.SetActive(true);
                gameObject.transform.localScale = Vector3.zero;
                GoKitLite.instance.scaleTo(transform, 2, savedLocalScale).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
                if(particleSystem != null)
                    particleSystem.gameObject.SetActive(true);
            }

        }
    }

}
