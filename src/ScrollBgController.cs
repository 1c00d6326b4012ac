using UnityEngine;

public class ScrollBgController : MonoBehaviour
{
    /// <summary>
    /// Cleared when the book changes or the user logs out, so the list starts again at its beginning.
    /// </summary>
    public static bool initPos = false;
}
