/*
 * Loads the scene named through SceneName in the background and fills ProgressImage with its
 * progress, holding activation until loading reaches 90%.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LoadingSceneController : MonoBehaviour
{
	static string _sceneName;


	public Image ProgressImage;

	AsyncOperation asyc;

	public static string SceneName
	{
		set { _sceneName = value; }
	}

	void Start()
	{

		StartCoroutine(LoadSceneCor());
	}

	IEnumerator LoadSceneCor()
	{
		int displayProgress = 0;
		int toProgress = 0;
		asyc = Application.LoadLevelAsync(_sceneName);
		asyc.allowSceneActivation = false;


		while (asyc.progress < 0.9f)
		{
			SetPercentage(asyc.progress * 100);
			yield return new WaitForEndOfFrame();

		}
		asyc.allowSceneActivation = true;

		toProgress = 100;

		// Progress stops at 0.9 while activation is held, so afterwards the bar is stepped from 90
		// to 100, one point per frame.
		displayProgress = 90;
		while (displayProgress < toProgress)
		{
			++displayProgress;
			Debug.Log(displayProgress);
			SetPercentage(displayProgress);
			yield return new WaitForEndOfFrame();
		}
	}


	void SetPercentage(float progress)
	{
		ProgressImage.fillAmount = progress / 100f;
	}
}
