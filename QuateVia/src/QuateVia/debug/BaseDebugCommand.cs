using System;
using QuateVia.RobotRunner;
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
        /// Registering the commands starts the debug layer, so this also puts the robot runner
        /// on the persistent object (once): the test robot that the hotkeys and the console switch
        /// on is run by it.
        /// </summary>
        public BaseDebugCommand(Action action, KeyCode key, params KeyCode[] modifiers)
        {
            this.action = action;
            this.key = key;
            this.modifiers = modifiers;
            Game.PersistentObject.AddOrGetComponent<RobotBatchRunner>();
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
