using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Portrait camera of a conversation participant: renders the participant into a texture shown
    /// in the conversation box, on a layer of its own.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class ConversationCamera : MonoBehaviour {
        public Material portraitMaterial;

        [Tooltip("Distance in front of the participant's face.")]
        public float distance = 2f;
        public float height = 1.5f;

        private Camera portraitCamera;
        private GameObject target;
        private int targetLayer;
        private int[] originalLayers;
        private Renderer[] targetRenderers;

        private Camera Camera {
            get {
                if (portraitCamera == null) { portraitCamera = GetComponent<Camera>(); }
                return portraitCamera;
            }
        }

        /// <summary>
        /// The texture the portrait is drawn into.
        /// </summary>
        public RenderTexture RT {
            get { return Camera.targetTexture; }
            set { Camera.targetTexture = value; }
        }

        /// <summary>
        /// Layer the participant's renderers are put on while drawn, and the only one the camera sees.
        /// </summary>
        public int TargetLayer {
            get { return targetLayer; }
            set {
                targetLayer = value;
                Camera.cullingMask = 1 << value;
                if (targetRenderers != null) {
                    foreach (var r in targetRenderers) {
                        if (r != null) { r.gameObject.layer = value; }
                    }
                }
            }
        }

        /// <summary>
        /// Aims at the participant and starts drawing it.
        /// </summary>
        public void SetupRenderering(GameObject participant) {
            StopRendering();
            target = participant;
            if (target == null) { return; }
            targetRenderers = target.GetComponentsInChildren<Renderer>(true);
            originalLayers = new int[targetRenderers.Length];
            for (int i = 0; i < targetRenderers.Length; i++) {
                originalLayers[i] = targetRenderers[i].gameObject.layer;
            }
            Transform t = target.transform;
            transform.position = t.position + Vector3.up * height + t.forward * distance;
            transform.LookAt(t.position + Vector3.up * height);
            gameObject.SetActive(true);
            Camera.enabled = true;
        }

        /// <summary>
        /// Stops drawing and gives the participant's renderers their layers back.
        /// </summary>
        public void StopRendering() {
            Camera.enabled = false;
            if (targetRenderers != null) {
                for (int i = 0; i < targetRenderers.Length; i++) {
                    if (targetRenderers[i] != null) { targetRenderers[i].gameObject.layer = originalLayers[i]; }
                }
            }
            targetRenderers = null;
            target = null;
        }
    }
}
