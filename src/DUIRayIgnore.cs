/*
 * Makes a UI graphic ignore every raycast, so pointer events pass through to whatever lies beneath
 * it.
 */
using UnityEngine;

public class DUIRayIgnore : MonoBehaviour, ICanvasRaycastFilter
{
    private void Start()
    {
    }

    private void Update()
    {
    }

    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        return false;
    }
}
