using System.IO;
using LitJson;
using UnityEngine;

/// <summary>
/// Reads the data of a downloaded course: persistentDataPath/ConfigBBCC/course.json.
/// </summary>
public class ConfigDataHandle
{
    private static ConfigDataHandle instance;

    public static ConfigDataHandle Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ConfigDataHandle();
            }
            return instance;
        }
    }

    /// <summary>
    /// Null when the course is not in the data folder.
    /// </summary>
    public CourseData LoadCouseData(int book, int course)
    {
        string path = Application.persistentDataPath + string.Format("/Config{0:d2}{1:d2}/course.json", book, course);
        if (!File.Exists(path))
        {
            return null;
        }
        return JsonMapper.ToObject<CourseData>(File.ReadAllText(path));
    }
}
