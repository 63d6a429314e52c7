using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.adventuremap {
    /// <summary>
    /// A short text (with an optional picture) that rises from a map point and fades away, e.g.
    /// "2/5" when a collectible is found.
    /// </summary>
    public class MapText : MonoBehaviour {
        public float riseSpeed = 2f;
        public float lifetime = 2f;

        private float age;

        /// <summary>
        /// Shows the text at the position, as a copy of the text prefab (which holds its MapText).
        /// </summary>
        public static MapText ShowText(GameObject textPrefab, string text, Sprite sprite, Vector3 position) {
            GameObject go = Instantiate(textPrefab, position, Quaternion.identity);
            MapText mapText = go.GetComponent<MapText>();

            var label = go.GetComponentInChildren<TMP_Text>(true);
            if (label != null) {
                label.text = text;
            }
            var image = go.GetComponentInChildren<Image>(true);
            if (image != null) {
                image.sprite = sprite;
                image.gameObject.SetActive(sprite != null);
            }
            var spriteRenderer = go.GetComponentInChildren<SpriteRenderer>(true);
            if (spriteRenderer != null) {
                spriteRenderer.sprite = sprite;
            }
            mapText.Text = text;
            return mapText;
        }

        /// <summary>
        /// The text shown.
        /// </summary>
        public string Text { get; private set; }

        private void Update() {
            age += Time.deltaTime;
            transform.position += Vector3.up * riseSpeed * Time.deltaTime;
            if (age >= lifetime) {
                Destroy(gameObject);
            }
        }
    }
}
