/*
 * Swaps the hardware cursor among four hand textures. Callers set the static cursorType, and a
 * single component, which Init adds to Game.PersistentObject, applies the change in LateUpdate.
 * The cursor is reset only when the requested type differs from the last one applied, so setting
 * the same type every frame costs nothing.
 */
using UnityEngine;
using QuateVia;
using QuateVia.utils;

[DisallowMultipleComponent]
public class MouseCursorManager : MonoBehaviour
{
    private static Texture2D defaultCursor = null;
    private static Texture2D highlightCursor = null;
    private static Texture2D defaultClickCursor = null;
    private static Texture2D highlightClickCursor = null;

    public enum CursorType { NONE, DEFAULT, HIGHLIGHT, DEFAULT_CLICK, HIGHLIGHT_CLICK }

    private static CursorType currentCursor;
    public static CursorType cursorType { get; set; }


    public static void Init()
    {
        // Init sets the applied type to NONE and the requested type to DEFAULT, so the first
        // LateUpdate always applies the default cursor.
        currentCursor = CursorType.NONE;

        defaultCursor = Resources.Load<Texture2D>("cursors/cursor_hand");
        highlightCursor = Resources.Load<Texture2D>("cursors/cursor_hand_lit");
        defaultClickCursor = Resources.Load<Texture2D>("cursors/cursor_hand_click");
        highlightClickCursor = Resources.Load<Texture2D>("cursors/cursor_hand_click_lit");

        cursorType = CursorType.DEFAULT;

        // Initialize this indirectly.
        Game.PersistentObject.AddComponent<MouseCursorManager>();
    }


    void LateUpdate()
    {
        if (currentCursor != cursorType)
        {
            currentCursor = cursorType;

            switch (currentCursor)
            {
                case CursorType.NONE:
                    // A null texture restores the system cursor.
                    Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                    break;

                case CursorType.HIGHLIGHT:
                    Cursor.SetCursor(highlightCursor, new Vector2(9.0f, 1.0f), CursorMode.Auto);
                    break;

                case CursorType.DEFAULT_CLICK:
                    Cursor.SetCursor(defaultClickCursor, new Vector2(9.0f, 1.0f), CursorMode.Auto);
                    break;

                case CursorType.HIGHLIGHT_CLICK:
                    Cursor.SetCursor(highlightClickCursor, new Vector2(9.0f, 1.0f), CursorMode.Auto);
                    break;

                // DEFAULT is handled here, as is any value outside the enum; all four textures
                // share the hotspot (9, 1), in pixels from the texture's top-left corner.
                default:
                    Cursor.SetCursor(defaultCursor, new Vector2(9.0f, 1.0f), CursorMode.Auto);
                    break;
            }
        }
    }


}
