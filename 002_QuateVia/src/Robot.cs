using System;
using System.Reflection;
using QuateVia;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of the test robots: components that play one screen by themselves while the game's test
/// robot is on (Ekapeli.testRobotActive). A robot starts its work in OnEnable; it stays disabled
/// while the test robot is off and stops (disabled, coroutines ended) once it is switched off.
/// QuateVia.RobotRunner.RobotBatchRunner gives each screen its robot and enables it.
/// </summary>
public class Robot : MonoBehaviour
{
    /// <summary>
    /// True while the running game is Ekapeli and its test robot is on.
    /// </summary>
    public static bool TestRobotActive
    {
        get
        {
            Ekapeli game = Game.Instance as Ekapeli;
            return game != null && game.testRobotActive;
        }
    }

    public virtual void Awake()
    {
        if (!TestRobotActive)
        {
            enabled = false;
        }
    }

    protected virtual void Update()
    {
        if (!TestRobotActive)
        {
            Stop();
        }
    }

    /// <summary>
    /// Disables the robot and ends its coroutines; enabling it again starts it from the beginning.
    /// </summary>
    public void Stop()
    {
        enabled = false;
        StopAllCoroutines();
    }

    /// <summary>
    /// Clicks the object the way a tap does: its pointer click handlers (a Button's click) run,
    /// else its EventDispatcher is told of a mouse click. False when nothing on it takes clicks.
    /// </summary>
    public static bool Click(GameObject target)
    {
        if (target == null)
        {
            return false;
        }
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        if (ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerClickHandler))
        {
            return true;
        }
        EventDispatcher dispatcher = target.GetComponent<EventDispatcher>();
        if (dispatcher != null)
        {
            dispatcher.NotifyMouseClicked();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Does the scene's part for a robot made at run time: each of its serialized object fields
    /// left empty gets the screen itself when the type fits, else the screen's member of the same
    /// name (a GameObject member gives its component of the field's type, and the other way round).
    /// </summary>
    internal void AssignFrom(Component screen)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type type = GetType(); type != typeof(Robot); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(flags))
            {
                bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                if (!serialized || !typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) || (UnityEngine.Object)field.GetValue(this) != null)
                {
                    continue;
                }
                object value = field.FieldType.IsInstanceOfType(screen) ? screen : MemberOf(screen, field.Name);
                if (value is GameObject && typeof(Component).IsAssignableFrom(field.FieldType))
                {
                    value = ((GameObject)value).GetComponent(field.FieldType);
                }
                else if (value is Component && field.FieldType == typeof(GameObject))
                {
                    value = ((Component)value).gameObject;
                }
                if (value != null && field.FieldType.IsInstanceOfType(value))
                {
                    field.SetValue(this, value);
                }
            }
        }
    }

    /// <summary>The value of the owner's field or property of that name, or null.</summary>
    internal static object MemberOf(object owner, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        for (Type type = owner.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, flags | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                return field.GetValue(owner);
            }
            PropertyInfo property = type.GetProperty(name, flags | BindingFlags.DeclaredOnly);
            if (property != null && property.GetIndexParameters().Length == 0 && property.CanRead)
            {
                return property.GetValue(owner);
            }
        }
        return null;
    }
}
