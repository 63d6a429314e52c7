/*
 * Gives a robot's click target and position through out parameters, and a wisp target.
 */
using UnityEngine;

public interface ITextClickingModule {
    bool GetRobotClickPosition(out GameObject clickable, out Vector3 clickPos);
    WispTarget GetWispTarget();
}
