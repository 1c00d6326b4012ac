/*
 * Data classes for course configuration. CourseData holds one course's info, scores, theory items,
 * fingering practice and ear-training games. LKConfig holds the ordered books with their course
 * cells and resolves a cell from one-based book and course numbers. Its helpers fall back to 0, an
 * empty string, or no change when no cell is found.
 */
using System.Collections.Generic;
using UnityEngine;

//课程信息
public class CourseInfo
{
    public int book;
    public int courseIndex;
    public string course;
    public string name;
    public string introduced;
}

//节奏视图全局配置
public class MusicResolution
{
    public int rhythmGameType;
    public int listenGameType;
}

//指法练习信息
public class MusicPracticeInfo
{
    public bool hasPractice;//是否拥有指法练习
    public bool hasDificult;//是否拥有难点选择
}


//课程内容
public class ContentInfo
{
    public MusicPracticeInfo practice;
    public MusicResolution musicResolution;
    public int challengeType;
    public int gameType;
}

public class MusicInfo
{
    public string name;
    public string xml;
    public string midi;
    public string backgroudImg;
    public int preludeCount;
    public double speed;
    /// <summary>
    /// Two staves unless the data sets another count.
    /// </summary>
    public int staffCount = 2;
    public int[] teacherMeasureList;
}

//乐理
public class MusicTheoryItem
{
    public string name;
    public string sceneName;
}

//节拍器配置
public class MetronomeConfig
{
    public int max;
    public int min;
    public int step;
    public int standard;
}

public class DifficultyItem
{
    public int begin;
    public int end;
}

//指法练习
public class MusicPractice
{
    public bool accompaniment;
    public bool leftHand;
    public bool rightHand;
    public MetronomeConfig metronomeConfig;
    public List<int[]> inputMeasureList;
    public List<int[]> muteMeasureList;

    //------------指法难点专题
    public List<DifficultyItem> difficultyList;
    public int idxDiffcultPratice;
    
}

//节奏图练习
public class RhythmGameConfig
{
    public MusicInfo musicInfo;
    public MetronomeConfig metronomeConfig;
}

//听音游戏
public class ListenGameConfig
{
    public string title;
    public int type;
    public List<string> imageList;
    public int rightIndex;
    public string musicName;
}

//视唱练耳游戏
public class MusicResolutionGame
{
    public int rhythmGameType;
    public int listenGameType;
    public List<RhythmGameConfig> rhythmGameList;
    public List<ListenGameConfig> listenGameList;
}

//课程数据
public class CourseData
{
    public CourseInfo courseInfo;
    public ContentInfo contentInfo;
    public List<MusicInfo> musicInfo;
    public List<MusicTheoryItem> musicTheoryList;
    public MusicPractice musicPractice;
    public MusicResolutionGame musicResolutionGame;
    public int version;//课程版本 用于请求服务器比较

    public string getcourseTitle()
    {
        return courseInfo.name;
    }

    /// <summary>
    /// Returns null for an index at or past the end of the list.
    /// </summary>
    public MusicTheoryItem getMusicTheoryItem(int index)
    {

        if (index < musicTheoryList.Count)
        {
            return musicTheoryList[index];
        }
        else return null;
    }

    /// <summary>
    /// Both game-type getters read musicResolutionGame directly, so it must be set before either is
    /// called.
    /// </summary>
    public int getRhythmGameType()
    {
        return musicResolutionGame.rhythmGameType;
    }

    public int getListenGameType()
    {
        return musicResolutionGame.listenGameType;
    }
}
public class CourseDataList 
{
    public List<CourseData> courseInfoList;
}

//=============有序课程列表====================

//书
public class BookConfig
{
    public List<CourseCell> courseList;//书里的所有课程
}

//本地json全局数据对象
public class LKConfig
{
    public List<BookConfig> bookConfigList;

    /// <summary>
    /// 0 doubles as the not-found result.
    /// </summary>
    public int GetCourseID(int book, int courseIndex)
    {
        CourseCell c = GetCourseCell(book, courseIndex);
        if (c!=null)
        {
            return c.id;
        }
        return 0;
    }

    public string GetCourseName(int book, int courseIndex)
    {
        CourseCell c = GetCourseCell(book, courseIndex);
        if (c != null)
        {
            return c.name;
        }
        return string.Empty;
    }

    /// <summary>
    /// Does nothing when no cell matches; the course list uses it to record the locally stored
    /// version.
    /// </summary>
    public void setVersion(int book, int courseIndex, int version)
    {
        CourseCell c = GetCourseCell(book, courseIndex);
        if (c != null)
        {
            c.version = version;
        }
    }

    /// <summary>
    /// Both numbers are one-based, so book 2, course 3 reads bookConfigList[1].courseList[2].
    /// Values above the counts return null; values below 1 are not checked here.
    /// </summary>
    public CourseCell GetCourseCell(int book, int courseIndex)
    {
        if (book <= bookConfigList.Count)
        {
            BookConfig bc = bookConfigList[book - 1];
            if (courseIndex <= bc.courseList.Count)
            {
                return bc.courseList[courseIndex - 1];
            }
        }
        return null;
    }
}
