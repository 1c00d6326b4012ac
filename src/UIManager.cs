using UnityEngine;

/// <summary>
/// Base class of the scene UI controllers.
/// </summary>
public class UIManager : MonoBehaviour
{
}
