/*
 * Callback that receives the menu GameObject that was shown last.
 */
using UnityEngine;

public delegate void MenuDelegate(GameObject lastMenu);
