/*
 * On start, unpacks the bundled Config0101.zip into the persistent data folder, but only when a
 * Config0101 directory is not already there. In the macOS editor the zip is extracted straight
 * from streaming assets. Elsewhere it is first read through a jar URL, written into persistent
 * data, and then extracted.
 */
using System.IO;
using UnityEngine;
public class CheckFirstFileController : MonoBehaviour {

    void Start () {
        // The bundled first course is unpacked once, on the first run.
        if (!Directory.Exists(Application.persistentDataPath + "/Config0101"))
        {
            CopyZip();
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// copy压缩包到可读写路径并解压
    /// </summary>
    private void CopyZip()
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            string zipPath = Application.streamingAssetsPath + "/Config0101.zip";

            string savePath = Application.persistentDataPath + "/";
            ZipUtility.UnzipFile(zipPath, savePath);
        }
        else
        {

            string zipSavePath = Application.persistentDataPath + "/Config0101.zip";
            string savePath = Application.persistentDataPath + "/";
            WWW www = new WWW("jar:file://" + Application.dataPath + "!/assets/Config0101.zip");

            // Busy-waits on the request, so the frame is blocked until the archive bytes are fully
            // read.
            while (!www.isDone)
            {

            }
            Tool.CreateFile(zipSavePath, www.bytes);
            ZipUtility.UnzipFile(zipSavePath, savePath);

        }
    }
}
