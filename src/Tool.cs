using System.IO;

public class Tool
{
    /// <summary>
    /// Creates the file, or replaces it when it is already there.
    /// </summary>
    public static void CreateFile(string path, byte[] bytes)
    {
        File.WriteAllBytes(path, bytes);
    }

    public static bool CheckFile(string path)
    {
        return File.Exists(path);
    }
}
