/*
 * Changes scenes: LoadLoadingScene opens the loading scene and hands it the target name, read when
 * that scene starts; OpenSceneOnly loads directly.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadManager : MonoBehaviour
{

	

	// Use this for initialization
	void Start()
	{

	}



	public static void LoadLoadingScene(string sceneName)
	{
		Application.LoadLevel("LoadingScene");
		LoadingSceneController.SceneName = sceneName;
		Resources.UnloadUnusedAssets();
	}

	public static void OpenSceneOnly(string sceneName)
	{
		SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
	}
}
