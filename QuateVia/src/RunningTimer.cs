/*
 * Counts elapsed time and writes it as minutes, seconds and hundredths into a text field from a
 * reused char buffer. StartTimer and StopTimer toggle enabled, so Update only adds time between
 * them, and ResetTimer zeroes the count and redraws.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Running timer for internal use (e.g. speedrunning).
/// </summary>
public class RunningTimer : MonoBehaviour
{
    [SerializeField]
    private TMP_Text timerText;

    public bool useCustomDeltaTime = false;
    public float CustomDeltaTime
    {
        get
        {
            return _customDT;
        }
        set
        {
            _customDT = value;
        }
    }

    private float timer = 0;
    private char[] buf;
    private static readonly char[] numbers = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
    private float _customDT = 1f / 60f;
    private bool startRequested = false;

    void Start()
    {
        // Nine characters fit the longest output, 999:59.99, and the buffer must exist before
        // ResetTimer below draws the text.
        buf = new char[9];
        // Keeps Update off unless StartTimer was called before Start ran.
        enabled = startRequested;
        ResetTimer();
    }

    [ContextMenu("Start timer")]
    public void StartTimer()
    {
        startRequested = true;
        enabled = true;
    }

    [ContextMenu("Stop timer")]
    public void StopTimer()
    {
        startRequested = false;
        enabled = false;
    }

    [ContextMenu("Reset timer")]
    public void ResetTimer()
    {
        timer = 0;
        UpdateText();
    }

    void Update()
    {
        if (!useCustomDeltaTime)
        {
            timer += Time.deltaTime;
        }
        else
        {
            timer += CustomDeltaTime;
        }
        UpdateText();
    }

    void UpdateText()
    {
        int minute = (int)(timer / 60);
        int second = (int)(timer % 60);
        // Hundredths of a second: 75.456 s gives minute 1, second 15, ms 45, drawn as 01:15.45.
        int ms = (int)(timer * 100) % 100;

        // Caps minutes at three digits so the nine-character buffer is not overrun.
        minute = Mathf.Min(999, minute);

        int i = 0;
        AppendNum(buf, ref i, minute);
        buf[i++] = ':';
        AppendNum(buf, ref i, second);
        buf[i++] = '.';
        AppendNum(buf, ref i, ms);

        timerText.SetCharArray(buf, 0, i);
    }

    /// <summary>
    /// Always writes at least two digits, padding with a leading zero, and three when num is 100 or
    /// more.
    /// </summary>
    static void AppendNum(char[] buf, ref int i, int num)
    {
        if (num >= 100)
        {
            buf[i++] = numbers[(num / 100) % 10];
        }

        if (num >= 10)
        {
            buf[i++] = numbers[(num / 10) % 10];
        }
        else
        {
            buf[i++] = '0';
        }

        buf[i++] = numbers[num % 10];
    }
}
