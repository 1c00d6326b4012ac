using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a short message as a Text on the named object (the scene's "Canvas") and removes it after
/// the given time.
/// </summary>
public class ToastMessage
{
    public static void ShowMessage(string msg, string parentName, float milliseconds)
    {
        GameObject parent = GameObject.Find(parentName);
        GameObject toast = new GameObject("Toast");
        toast.transform.SetParent(parent.transform);
        toast.AddComponent<Text>().text = msg;
        Object.Destroy(toast, milliseconds / 1000f);
    }
}
