using System;
using UnityEngine;

namespace QuateVia.debug
{
    /// <summary>
    /// One debug hotkey of DebugCommands: the first key given is the key pressed, the others are
    /// the modifiers held with it. Update runs the action on the frame the key goes down while
    /// exactly those of Control and Shift are held.
    /// </summary>
    public class BaseDebugCommand
    {
        private static readonly KeyCode[] modifierKeys = { KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftShift, KeyCode.RightShift };

        private readonly Action action;
        private readonly KeyCode key;
        private readonly KeyCode[] modifiers;

        /// <summary>
        /// Registering the commands is the start of the debug layer, so this also makes sure its
        /// prefabs and the robot runner are there (DebugAssets.Ensure).
        /// </summary>
        public BaseDebugCommand(Action action, KeyCode key, params KeyCode[] modifiers)
        {
            this.action = action;
            this.key = key;
            this.modifiers = modifiers;
            DebugAssets.Ensure();
        }

        public void Update()
        {
            if (!Input.GetKeyDown(key))
            {
                return;
            }
            foreach (KeyCode modifier in modifierKeys)
            {
                if (Input.GetKey(modifier) != (Array.IndexOf(modifiers, modifier) >= 0))
                {
                    return;
                }
            }
            action();
        }
    }
}
