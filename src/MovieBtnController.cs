/*
 * Plays the selected course's story video full screen when the button is clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

/// <summary>
/// 播放动画
/// </summary>
public class MovieBtnController : MonoBehaviour {
    
    void Start()
    {
        
	}
	
	void Update()
    {
    }

    void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() => { btnClick(gameObject); });
    }

    private void btnClick(GameObject button)
    {
        string bookIndex = String.Format("{0:d2}", GlobalDataHandle.SelectedBook);
        string courseIndex = String.Format("{0:d2}", GlobalDataHandle.SelectedCourse);
        // The folder uses two-digit numbers while the file name uses plain ones, so book 1, course
        // 5 gives /Config0105/story1-5.mp4.
        string cfgPath = "/Config" + bookIndex + courseIndex + "/";

        string mp4Name = "story" + GlobalDataHandle.SelectedBook + "-" + GlobalDataHandle.SelectedCourse + ".mp4";

        FileInfo destFile = new FileInfo(Application.persistentDataPath + cfgPath + mp4Name);
        if (destFile.Exists)
        {
            mp4Name = "file://" + Application.persistentDataPath + cfgPath + mp4Name;
        }

        Debug.Log(mp4Name);

        Handheld.PlayFullScreenMovie(mp4Name);
    }
}
