using System.Collections;
using QuateVia.ingame;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The test robot of the trial games (BaseTrialGame). Once enabled it keeps answering through
/// TryToFindTargetAnswer: this base clicks a random TestRobotClickable, else, in a text clicking
/// game, the place the game gives for a robot click (a pointer click at that position); games
/// with their own way of answering override it (TestRobotBaseWriting).
/// </summary>
public class TestRobot : Robot
{
    /// <summary>Chance (0..1) that the robot gives the correct answer where it picks one.</summary>
    [Range(0f, 1f)]
    public float performanceChance = 0.8f;

    /// <summary>The trial game of the scene (looked up again while there is none).</summary>
    protected BaseTrialGame _module;

    /// <summary>
    /// The game's trial behaviour; null until the game has one, so the robot waits for it.
    /// </summary>
    protected BaseTrialBehaviour trialBehaviour
    {
        get
        {
            if (_module == null)
            {
                _module = GameModule.FindModule<BaseTrialGame>();
            }
            return _module != null ? _module.trialBehaviour : null;
        }
    }

    protected virtual void OnEnable()
    {
        _module = GameModule.FindModule<BaseTrialGame>();
        StartCoroutine(TryToFindTargetAnswer());
    }

    protected virtual IEnumerator TryToFindTargetAnswer()
    {
        while (true)
        {
            if (trialBehaviour != null && !ClickRandomClickable())
            {
                ITextClickingModule textModule = _module as ITextClickingModule;
                GameObject clickable;
                Vector3 clickPosition;
                if (textModule != null && Random.value < performanceChance && textModule.GetRobotClickPosition(out clickable, out clickPosition))
                {
                    PointerEventData pointer = new PointerEventData(EventSystem.current);
                    pointer.position = clickPosition;
                    ExecuteEvents.Execute(clickable, pointer, ExecuteEvents.pointerClickHandler);
                }
            }
            yield return new WaitForSeconds(Random.Range(0.2f, 1f));
        }
    }

    /// <summary>
    /// Tries the scene's TestRobotClickables from a random one on, each with its own chance, and
    /// clicks the first that takes it. True when one was clicked.
    /// </summary>
    protected bool ClickRandomClickable()
    {
        TestRobotClickable[] clickables = FindObjectsOfType<TestRobotClickable>();
        int start = Random.Range(0, clickables.Length);
        for (int i = 0; i < clickables.Length; i++)
        {
            if (clickables[(start + i) % clickables.Length].TryClick())
            {
                return true;
            }
        }
        return false;
    }
}
