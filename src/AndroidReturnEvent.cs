using UnityEngine;

/// <summary>
/// The Android back key. A press is first offered to the single-click handlers; a second press soon
/// after one that no handler took raises the double-click event.
/// </summary>
public class AndroidReturnEvent : UnitySingleton<AndroidReturnEvent>
{
    public delegate void DoubleClickDelegate();

    public delegate bool SingleClickDelegate();

    public event DoubleClickDelegate DoubleClickEvent;

    public event SingleClickDelegate SingleClickEvent;

    private float lastClickTime = -10f;

    private float doubleClickTime = 2f;

    void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }
        if (SingleClickEvent != null)
        {
            foreach (SingleClickDelegate handler in SingleClickEvent.GetInvocationList())
            {
                if (handler())
                {
                    lastClickTime = -10f;
                    return;
                }
            }
        }
        if (Time.time - lastClickTime < doubleClickTime)
        {
            lastClickTime = -10f;
            if (DoubleClickEvent != null)
            {
                DoubleClickEvent();
            }
        }
        else
        {
            lastClickTime = Time.time;
        }
    }
}
