/*
 * Observer contract; Notify receives the Unity object that sent the notification.
 */
using UnityEngine;

public interface IObserver {
    void Notify(UnityEngine.Object sender);
}
