using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A panel that shows the keyboard messages while it is in the scene.
/// </summary>
public class DebugPanel : MonoBehaviour
{
    public static DebugPanel Instance;

    public Text text;

    void Awake()
    {
        Instance = this;
    }

    public void Output(string msg)
    {
        text.text += msg + "\n";
    }
}
