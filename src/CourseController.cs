/*
 * Singleton for the course list screen. It shows the selected book's title, keeps the list
 * position across scene changes, and refreshes every registered course item when the LK config
 * request returns. Items add themselves through AddCourseItemController. RecordPos stores the
 * position in static fields so that the next instance can restore it in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CourseController : UnitySingleton<CourseController>
{
    public Text bookIndexText;

    private List<CourseItemController> courseItemList = new List<CourseItemController>();
    /// <summary>
    /// Static so the flag and position outlive the scene; set by RecordPos and consumed once in
    /// Awake.
    /// </summary>
    public static bool needGotoMyPos = false;
    private static Vector3 myPos;

    // Use this for initialization
    void Start()
    {
        bookIndexText.text = getBookName(GlobalDataHandle.SelectedBook);
    }

    // Update is called once per frame
    void Update()
    {

    }
    void Awake()
    {
        if (needGotoMyPos)
        {
            gameObject.transform.localPosition = myPos;
            // Cleared after use, so later loads start at the default position unless RecordPos
            // runs again.
            needGotoMyPos = false;
        }
        UnitySingleton<LKConfigRequest>.Instance.Request(ConfigRequestCallBack);
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidReturnEvent.Instance.DoubleClickEvent += AndroidDoubleClick;
        }
    }

    /// <summary>
    /// Maps books 1 to 4 to their titles; any other index yields an empty string.
    /// </summary>
    private string getBookName(int index)
    {
        string titleName = string.Empty;
        switch (index)
        {
            case 1:
                titleName = "第一册";
                break;
            case 2:
                titleName = "第二册";
                break;
            case 3:
                titleName = "第三册";
                break;
            case 4:
                titleName = "第四册";
                break;
        }
        return titleName;
    }

    private void AndroidDoubleClick()
    {
        Application.Quit();
    }

    void OnDestroy()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidReturnEvent.Instance.DoubleClickEvent -= AndroidDoubleClick;
        }
    }

    public void RecordPos()
    { 
        myPos = transform.localPosition;
        needGotoMyPos = true;
    }

    /// <summary>
    /// The response data is ignored; each registered item simply re-reads the global config in
    /// RefreshState.
    /// </summary>
    private void ConfigRequestCallBack(LitJson.JsonData data)
    {
        for (int i = 0; i < courseItemList.Count; i++)
        {
            courseItemList[i].RefreshState();
        }
    }

    public void AddCourseItemController(CourseItemController item)
    {
        courseItemList.Add(item);
    }
}
