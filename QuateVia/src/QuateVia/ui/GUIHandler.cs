/*
 * Holds process-wide static state for modal UI: a stack of modal objects, a registry of uGUI
 * raycasters and a counter that disables tagged buttons. BeginModalObject and EndModalObject are
 * meant to be paired. The first Begin turns off each enabled registered raycaster and disables
 * GInput, and the End that brings the count down from one re-enables them. ResetStacks and
 * RestorePreviousStacks save and bring back this state as a whole. DisableCanvases and
 * RestoreCanvases snapshot and restore CanvasGroups.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using GraphoStateEditorData;

namespace QuateVia.ui
{
    public class GUIHandler : MonoBehaviour
    {
        /// <summary>
        /// Modal objects in the order they were begun; the last entry is the current one.
        /// </summary>
        private static List<GameObject> modalObjects = new List<GameObject>();
        /// <summary>
        /// Each registered raycaster together with the enabled state it had before the modal block;
        /// entries are added only through RegisterRaycaster.
        /// </summary>
        private static List<StoredRayCaster> raycasters = new List<StoredRayCaster>();

        public class StoredRayCaster
        {
            public BaseRaycaster rayCaster;
            public bool wasEnabled;
            public StoredRayCaster(BaseRaycaster rayCaster)
            {
                this.rayCaster = rayCaster;
                this.wasEnabled = rayCaster.enabled;
            }
        }


        /// <summary>
        /// Filled by ResetStacks(true); AddRange copies references, so these StoredRayCaster
        /// entries are the same objects as in the live list.
        /// </summary>
        private static List<GameObject> modalObjectsBackup = new List<GameObject>();
        private static List<StoredRayCaster> raycastersBackup = new List<StoredRayCaster>();


        /// <summary>
        /// Nesting counters: uiStack backs DisabledUIObjects and modalObjectStack backs
        /// HasModalObject. modalObjectStack is counted separately from modalObjects.Count.
        /// </summary>
        private static int uiStack = 0;
        private static int modalObjectStack = 0;
        private static int modalObjectStackBackup = 0;

        private static GUIHandler instance;


        public static bool DisabledUIObjects
        {
            get { return uiStack > 0; }
            // Setting true increments the count and false decrements it. For example, true, true,
            // false leaves it at 1, so buttons stay disabled.
            set { SetUIObjectsEnabled(value); }
        }


        /// <summary>
        /// Currently active modal object
        /// </summary>
        public static GameObject CurrentModalObject
        {
            get { return modalObjects.Count > 0 ? modalObjects[modalObjects.Count - 1] : null; }
            private set
            {
                // Assigning null pops the top entry; any other value is pushed.
                if (value == null)
                {
                    if (modalObjects.Count > 0)
                        modalObjects.RemoveAt(modalObjects.Count - 1);
                }
                else
                    modalObjects.Add(value);
            }
        }

        /// <summary>
        /// Are any modal objects active in the scene.
        /// </summary>
        public static bool HasModalObject
        {
            get { return modalObjectStack > 0; }

        }

        public static void BeginModalObject(GameObject modalObject)
        {
            // An object already on the stack is ignored, so a repeated Begin does not raise the
            // count.
            if(modalObjects.Contains(modalObject)) return;

            CurrentModalObject = modalObject;
            modalObjectStack++;
            // Only the outermost modal object saves and disables raycasters. Otherwise a nested
            // Begin would overwrite the saved states with already-disabled ones.
            if (modalObjectStack == 1)
            {
                for (int i = 0; i < raycasters.Count; i++)
                {
                    StoredRayCaster rswe = raycasters[i];
                    // Destroyed raycasters are recorded as not enabled and are skipped from then
                    // on.
                    rswe.wasEnabled = rswe.rayCaster != null && rswe.rayCaster.enabled;
                    if (rswe.wasEnabled)
                    {
                        rswe.rayCaster.enabled = false;
                    }
                }
                GInput.inputEnabled = false;
            }
        }

        /// <summary>
        /// Pops the most recently begun modal object rather than looking up modalObject.
        /// </summary>
        public static void EndModalObject(GameObject modalObject)
        {
            // Only the End that closes the outermost modal object restores raycasters and input.
            if (modalObjectStack == 1)
            {
                GameObject uGUIHolder = FindUGUIHolder();
                // Raycasters are re-enabled only when a uGUI Holder is found, while GInput is
                // re-enabled either way.
                if (uGUIHolder != null)
                {
                    //Re-enable GUI Raycasters
                    for (int i = 0; i < raycasters.Count; i++)
                    {
                        StoredRayCaster rswe = raycasters[i];
                        if (rswe.wasEnabled && rswe.rayCaster != null)
                        {
                            rswe.rayCaster.enabled = true;
                        }
                    }
                }
                GInput.inputEnabled = true;
            }

            CurrentModalObject = null;

            // The count is clamped at zero, so an extra End cannot make it negative.
            modalObjectStack = Mathf.Max(0, modalObjectStack - 1);
        }

        /// <summary>
        /// Clears the modal stack and the raycaster registry without changing any raycaster's
        /// enabled flag or GInput. When storeCurrentStack is true, the current values are saved
        /// first for RestorePreviousStacks.
        /// </summary>
        public static void ResetStacks(bool storeCurrentStack)
        {
            if (storeCurrentStack)
            {
                raycastersBackup.Clear();
                raycastersBackup.AddRange(raycasters);
                modalObjectStackBackup = modalObjectStack;
                modalObjectsBackup.Clear();
                modalObjectsBackup.AddRange(modalObjects);
            }
            raycasters.Clear();
            modalObjects.Clear();
            modalObjectStack = 0;
        }

        /// <summary>
        /// Replaces the current state with the saved one and then empties the backup, so a second
        /// call without a new ResetStacks(true) leaves everything empty.
        /// </summary>
        public static void RestorePreviousStacks()
        {
            raycasters.Clear();
            raycasters.AddRange(raycastersBackup);
            modalObjectStack = modalObjectStackBackup;
            modalObjects.Clear();
            modalObjects.AddRange(modalObjectsBackup);
            ClearPreviousStacksBackup();
        }

        public static void ClearPreviousStacksBackup()
        {
            raycastersBackup.Clear();
            modalObjectsBackup.Clear();
            modalObjectStackBackup = 0;
        }

        /// <summary>
        /// Searches by tag first, then by the two object names, and logs an error and returns null
        /// if none of them exist.
        /// </summary>
        public static GameObject FindUGUIHolder()
        {
            GameObject inputObject = GameObject.FindGameObjectWithTag("uGUI Holder");
            if (inputObject == null) inputObject = GameObject.Find("uGUI Holder");
            if (inputObject == null) inputObject = GameObject.Find("Level uGUI Holder");
            if (inputObject == null) Debug.LogError("uGUI Holder not found");
            return inputObject;
        }

        private static void SetUIObjectsEnabled(bool value)
        {
            // Clamped so an extra false cannot push the count below zero.
            uiStack = Mathf.Max((uiStack + (value ? 1 : -1)), 0);
            bool button_disabled = uiStack > 0;
            SetGUIButtonsDisabled(button_disabled);
        }

        /// <summary>
        /// Applies its argument directly, ignoring uiStack. Objects tagged GraphoButton_New are
        /// gated through a CanvasGroup, and those tagged GraphoButton through SetClickable.
        /// FindGameObjectsWithTag returns only active objects, so buttons activated later keep
        /// their old state.
        /// </summary>
        public static void SetGUIButtonsDisabled(bool disabled)
        {
            GameObject[] btns;
            btns = GameObject.FindGameObjectsWithTag("GraphoButton_New");
            foreach (var btn in btns)
            {
                var cg = btn.AddOrGetComponent<CanvasGroup>();
                cg.interactable = !disabled;
            }
            btns = GameObject.FindGameObjectsWithTag("GraphoButton");
            foreach (var btn in btns)
            {
                btn.SetClickable(!disabled);
            }
        }

        /// <summary>
        /// Singleton for GUIHandler. DontDestroyOnLoad on instantiation.
        /// </summary>
        private static GUIHandler Instance
        {
            // Looks for an object named GUIHandler first. Only when no such object exists is the
            // Resources prefab GUI/GuiHandler instantiated, kept across scene loads and parented
            // under Game.PersistentObject.
            get
            {
                GameObject go = null;
                if (instance == null)
                {
                    go = GameObject.Find("GUIHandler");
                    if (go != null)
                        instance = go.GetComponent<GUIHandler>();
                }

                if(instance == null)
                {
                    if (go == null) {
                        go = Instantiate(Resources.Load("GUI/GuiHandler")) as GameObject;
                        go.name = "GUIHandler";
                        DontDestroyOnLoad(go);
                        Game.PersistentObject.AddChild(go);
                    }
                    instance = go.GetComponent<GUIHandler>();
                }
                return instance;
            }
        }

        public struct StoredCanvas
        {
            public CanvasGroup canvasGroup;
            public bool wasInteractable;
            public bool wasBlocking;
            public float alpha;

        }

        /// <summary>
        /// Snapshots every active CanvasGroup, then makes it non-interactable and stops it blocking
        /// raycasts; with makeInvisible it also sets alpha to 0. Pass the returned array to
        /// RestoreCanvases.
        /// </summary>
        public static StoredCanvas[] DisableCanvases(bool makeInvisible = false)
        {
            CanvasGroup[] canvasGroups = Object.FindObjectsOfType<CanvasGroup>();
            StoredCanvas[] initialStates = new StoredCanvas[canvasGroups.Length];
            for (int i = 0; i < canvasGroups.Length; i++)
            {
                CanvasGroup group = canvasGroups[i];
                StoredCanvas state = new StoredCanvas()
                {
                    canvasGroup = group,
                    wasBlocking = group.blocksRaycasts,
                    wasInteractable = group.interactable,
                    alpha = group.alpha
                };
                initialStates[i] = state;
                if (makeInvisible)
                {
                    group.alpha = 0;
                }
                group.interactable = false;
                group.blocksRaycasts = false;
            }
            return initialStates;
        }

        /// <summary>
        /// Writes back the alpha, raycast blocking and interactable values captured by
        /// DisableCanvases.
        /// </summary>
        public static void RestoreCanvases(StoredCanvas[] canvasGroups)
        {
            foreach (var state in canvasGroups)
            {
                state.canvasGroup.alpha = state.alpha;
                state.canvasGroup.blocksRaycasts = state.wasBlocking;
                state.canvasGroup.interactable = state.wasInteractable;
            }
        }

        /// <summary>
        /// Duplicates are detected by reference and ignored. The enabled state at registration time
        /// is stored, and a raycaster registered during a modal block is not disabled by that
        /// block.
        /// </summary>
        public static void RegisterRaycaster(BaseRaycaster raycaster)
        {
            foreach (StoredRayCaster swre in raycasters)
            {
                if (swre.rayCaster == raycaster) return;
            }
            raycasters.Add(new StoredRayCaster(raycaster));
        }

    }
}
