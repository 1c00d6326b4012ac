using UnityEngine;

/// <summary>
/// Splash screen that keeps the screen awake and opens the chooser after two seconds.
/// </summary>
public class LogoController : MonoBehaviour
{

	// Use this for initialization
	void Start()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Invoke("EnterGame", 2f);
	}

	// Update is called once per frame
	void Update()
	{
	}

	void EnterGame()
	{
		LoadManager.OpenSceneOnly("ChoiceClassScene");
	}
}
