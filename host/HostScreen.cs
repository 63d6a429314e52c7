// The screen and the mouse of the host, written for this project: the stand-in draws nothing, so a
// typed "[screen]" prints what the screen would show (the active objects that show text or take
// clicks, by their path in the hierarchy), and "[click PATH]" clicks an object as a mouse does.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.Host
{
    /// <summary>What the screen shows, and the mouse's clicks on it.</summary>
    public static class HostScreen
    {
        /// <summary>The active objects of the loaded and the kept scenes, roots first, each followed by its children.</summary>
        static List<(string path, GameObject go)> Shown()
        {
            var shown = new List<(string, GameObject)>();
            foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                if (t.parent == null) Add(t, t.name, shown);
            }
            // Copies at one path (two bubbles of one letter) are told apart: the second is "PATH#2".
            var seen = new Dictionary<string, int>();
            for (int i = 0; i < shown.Count; i++)
            {
                seen.TryGetValue(shown[i].Item1, out int count);
                seen[shown[i].Item1] = ++count;
                if (count > 1) shown[i] = (shown[i].Item1 + "#" + count, shown[i].Item2);
            }
            return shown;
        }

        static void Add(Transform t, string path, List<(string, GameObject)> shown)
        {
            if (!t.gameObject.activeInHierarchy) return;
            shown.Add((path, t.gameObject));
            for (int i = 0; i < t.childCount; i++) Add(t.GetChild(i), path + "/" + t.GetChild(i).name, shown);
        }

        /// <summary>Prints a line for each shown object with text, a control or a click handler of the game.</summary>
        public static void Print()
        {
            Console.WriteLine("screen: scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            foreach (var (path, go) in Shown())
            {
                var parts = new List<string>();
                foreach (var c in go.GetComponents<Component>())
                {
                    var b = c as Behaviour;
                    if (b != null && !b.enabled) continue;
                    string part = Describe(c);
                    if (part != null) parts.Add(part);
                }
                if (parts.Count > 0) Console.WriteLine("  " + path + ": " + string.Join("; ", parts));
            }
        }

        static string Describe(Component c)
        {
            switch (c)
            {
                case Text text: return "text \"" + text.text + "\"";
                case TMP_Text tmp: return "text \"" + tmp.text + "\"";
                case Button button: return "button" + (button.interactable ? "" : " (not interactable)");
                case Toggle toggle: return "toggle " + (toggle.isOn ? "on" : "off") + (toggle.interactable ? "" : " (not interactable)");
                case InputField field: return "input \"" + field.text + "\"" + (field.isFocused ? " (focused)" : "");
                case TMP_InputField tmpField: return "input \"" + tmpField.text + "\"" + (tmpField.isFocused ? " (focused)" : "");
                // A picture that takes clicks (a temple symbol) is named by its sprite; blank art, named
                // after its member ("sprite"), shows nothing.
                case SpriteRenderer picture when picture.sprite != null && picture.sprite.name != "sprite" && c.GetComponents<Component>().Any(o => o is Collider || o is Collider2D):
                    return "picture \"" + picture.sprite.name + "\"";
                case TMP_Dropdown dropdown: return "dropdown [" + string.Join(", ", dropdown.options.Select(o => o.text)) + "] value " + dropdown.value;
            }
            if (c is IPointerClickHandler || c is IPointerDownHandler) return "clicks (" + c.GetType().Name + ")";
            if (c is Collider || c is Collider2D) return "clicks (" + c.GetType().Name + ")";
            return null;
        }

        /// <summary>
        /// The camera that the pointer meets the object through, as Unity's raycasters take it: its
        /// Canvas's worldCamera (none for an overlay canvas, which is drawn in screen space), else
        /// the camera drawn last whose culling mask holds the object's layer.
        /// </summary>
        static Camera EventCamera(GameObject go)
        {
            var canvas = go.GetComponentInParent<Canvas>();
            if (canvas != null) return canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            return Camera.allCameras.LastOrDefault(c => (c.cullingMask & (1 << go.layer)) != 0);
        }

        /// <summary>
        /// Clicks the object named by its path (or by the end of its path, its name or more, where
        /// only one shown object has it):
        /// the pointer goes down, up and clicks, through ExecuteEvents as the robots click, and an
        /// object with a collider gets the mouse messages (OnMouseDown, OnMouseUp, OnMouseUpAsButton).
        /// A text that one shown object shows clicks where it is shown (its nearest clickable
        /// parent); a path of a shown dropdown and one of its options' text chooses that option.
        /// "PATH@N" puts the pointer on character N (from 0) of the text at PATH, where the camera
        /// that shows the text sees it (a sentence whose gaps take clicks).
        /// </summary>
        public static void Click(string path)
        {
            int character = -1;
            int at = path.LastIndexOf('@');
            if (at > 0 && int.TryParse(path.Substring(at + 1), out int n))
            {
                character = n;
                path = path.Substring(0, at);
            }
            var shown = Shown();
            var matches = shown.Where(s => s.path == path).ToList();
            if (matches.Count == 0) matches = shown.Where(s => s.path.EndsWith("/" + path)).ToList();
            if (matches.Count == 0)
            {
                // A text shown once: the click lands on what holds it (its nearest clickable parent).
                var texts = shown.Where(s => s.go.GetComponents<Component>().Any(c => (c as TMP_Text)?.text == path || (c as Text)?.text == path)).ToList();
                if (texts.Count == 1)
                {
                    var t = texts[0].go.transform;
                    while (t.parent != null && t.GetComponent<IPointerClickHandler>() == null) t = t.parent;
                    matches = shown.Where(s => s.go == t.gameObject).ToList();
                }
            }
            int slash = path.LastIndexOf('/');
            var dropdown = matches.Count == 0 && slash > 0 ? shown.Where(s => s.path == path.Substring(0, slash)).Select(s => s.go.GetComponents<TMP_Dropdown>().FirstOrDefault()).FirstOrDefault(d => d != null) : null;
            int option = dropdown != null ? dropdown.options.FindIndex(o => o.text == path.Substring(slash + 1)) : -1;
            if (option >= 0 && dropdown.IsInteractable())
            {
                // "[click DROPDOWN/Option]": the dropdown opened and that option chosen.
                dropdown.value = option;
                return;
            }
            if (matches.Count != 1)
            {
                Console.WriteLine("click: " + (matches.Count == 0 ? "nothing is shown at " : "more than one object is named ") + path);
                return;
            }
            GameObject target = matches[0].go;
            // A 2D object whose body is not simulated has its colliders off: the mouse does not reach it (a popped bubble).
            var body = target.GetComponentInParent<Rigidbody2D>();
            if (body != null && !body.simulated)
            {
                Console.WriteLine("click: nothing takes the click at " + path);
                return;
            }
            var pointer = new PointerEventData(EventSystem.current);
            var text = target.GetComponents<Component>().OfType<TMP_Text>().FirstOrDefault();
            if (character >= 0 && text != null && character < text.textInfo.characterCount)
            {
                TMP_CharacterInfo info = text.textInfo.characterInfo[character];
                Vector3 middle = (text.transform.TransformPoint(info.vertex_BL.position) + text.transform.TransformPoint(info.vertex_TR.position)) * 0.5f;
                pointer.position = RectTransformUtility.WorldToScreenPoint(EventCamera(target), middle);
            }
            ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerClickHandler);
            // An object with a collider gets Unity's mouse messages too.
            if (target.GetComponents<Component>().Any(c => c is Collider || c is Collider2D))
            {
                foreach (var message in new[] { "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton" }) target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
