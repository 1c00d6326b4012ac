/*
 * Asks the server whether a course, given by id and version, has an update, and downloads and
 * unpacks update archives into the app's persistent data folder. The lookup follows the same
 * pattern as the other request singletons: a guarded Request, a posting coroutine and a
 * seven-second timer that cancel each other. DownFile has no busy flag or timer. It saves the body
 * as temp.zip, checks that every archive entry lands inside the target folder, and then unzips.
 * StopDownFile ends all of this object's coroutines at once, including the lookup.
 */
using UnityEngine; 
using System.Collections;  
using System.IO;
using System;
using ICSharpCode.SharpZipLib.Zip;

public class CourseUpdateRequest : UnitySingleton<CourseUpdateRequest>
{
    IEnumerator requestIenum;
    IEnumerator timeoutlenum;
    private bool requestBack = false;
    private bool inRequest = false;

    public delegate void RequestCallBackDelegate(LitJson.JsonData data);
    /// <summary>
    /// Gets false when there is no network, when an archive entry would land outside the folder, or
    /// when the unzip reports failure; otherwise it gets true.
    /// </summary>
    public delegate void DownLoadCallBackDelegate(bool success);
    /// <summary>
    /// Gets WWW's progress fraction, from 0 to 1, once per frame while the download runs.
    /// </summary>
    public delegate void ProgressCallBackDelegate(float progress);
    public event RequestCallBackDelegate RequestCallBack;

    public void Request(int id,int version, RequestCallBackDelegate listen = null)
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {

        }
        else
        {
            ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000f);
            return;
        }

        if (inRequest)
        {
            ToastMessage.ShowMessage("正在请求数据,请勿重复点击!", "Canvas", 2000f);
            return;
        }

        RequestCallBack = listen;
        requestBack = false;
        inRequest = true;
        requestIenum = HttpGet(id,version);
        StartCoroutine(requestIenum);
        timeoutlenum = TimeOut();
        StartCoroutine(timeoutlenum);
    }

    IEnumerator TimeOut()
    {
        yield return new WaitForSeconds(7f);
        if (!requestBack)
        {
            ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000f);
            StopCoroutine(requestIenum);
        }
        inRequest = false;
    }

    IEnumerator HttpGet(int id,int version)
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GlobalDataHandle.Token);
        form.AddField("id", id);
        form.AddField("version", version);
        WWW wwwData = new WWW(GlobalInfomationUtilClass.CourseUpdateUrl, form);
        yield return wwwData;
        LitJson.JsonData jd = null;
        if (wwwData.isDone)
        {
            requestBack = true;
            Debug.Log(wwwData.text);
            if (wwwData.error != null)
            {
                Debug.Log("数据请求错误 CourseUpdateRequest");
                jd = null;
            }
            else
            {
                jd = LitJson.JsonMapper.ToObject(wwwData.text); 
                Debug.Log("Success CourseUpdateRequest");
            }
        }
        if (RequestCallBack != null)
        {
            RequestCallBack(jd);
        }
        inRequest = false;
        StopCoroutine(timeoutlenum);
    }

    public void DownFile(string url, DownLoadCallBackDelegate listen = null, ProgressCallBackDelegate proListen = null)
    {
        Debug.Log("DownFile url = " + url);
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {

        }
        else
        {
            ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000f);
            // The listener is called directly here because DownLoadCallBack has not been set yet
            // and no coroutine will start.
            if (listen != null)
            {
                listen(false);
            }
            return;
        }

        DownLoadCallBack = listen;
        ProgressCallBack = proListen;
        StartCoroutine(DownLoadFile(url));
    }

    /// <summary>
    /// Stops every coroutine on this object, including a pending update lookup and its timer, and
    /// frees the lookup for the next Request. Dropping the listener means no result is reported.
    /// </summary>
    public void StopDownFile()
    {
        DownLoadCallBack = null;
        StopAllCoroutines();
        inRequest = false;
    }

    public event DownLoadCallBackDelegate DownLoadCallBack;
    private IEnumerator DownLoadFile(string url)
    {
        bool success = true;
        WWW www = new WWW(url);
        while (!www.isDone)
        {
            if (ProgressCallBack != null)
            {
                ProgressCallBack(www.progress);
            }
            yield return new WaitForEndOfFrame();            
        }
        if (www.isDone)
        {
            byte[] dataBytes = www.bytes;
            // CreateFile writes to temp.zip under the given folder whatever name is passed, so the
            // next line looks for that fixed path.
            CreateFile(Application.persistentDataPath, "xxx", dataBytes, dataBytes.Length);
            FileInfo fileInfo = new FileInfo(Application.persistentDataPath + "/temp.zip");
            if (fileInfo.Exists)
            {
                string inputFile = Application.persistentDataPath + "/temp.zip";
                string outputDir = Application.persistentDataPath + "/";
                // Entries are checked before anything is extracted, so one bad entry blocks the
                // whole archive rather than leaving a partial unpack.
                if (EntriesStayInside(inputFile, outputDir))
                {
                    success = ZipUtility.UnzipFile(inputFile, outputDir, null, null, null);
                }
                else
                {
                    success = false;
                }
            }
        }
        if (DownLoadCallBack != null)
        {
            DownLoadCallBack(success);
        }

    }

    /// <summary>
    /// Returns true only when each entry's full path, resolved against the output folder, stays
    /// inside it. With root "/data/app/", the entry "../x" resolves to "/data/x", which lacks the
    /// prefix, so the method returns false. The entry "." resolves to "/data/app", which lacks the
    /// trailing separator, but adding the separator makes it equal to root, so the folder itself is
    /// allowed. Any exception, such as an unreadable archive, also gives false.
    /// </summary>
    private static bool EntriesStayInside(string zipPath, string outputDir)
    {
        try
        {
            string root = Path.GetFullPath(outputDir);
            string sep = Path.DirectorySeparatorChar.ToString();
            // The trailing separator keeps a sibling such as "/data/apples" from passing the
            // prefix test against "/data/app".
            if (!root.EndsWith(sep))
            {
                root += sep;
            }
            ZipFile zip = new ZipFile(zipPath);
            try
            {
                foreach (ZipEntry entry in zip)
                {
                    string target = Path.GetFullPath(Path.Combine(root, entry.Name));
                    if (!target.StartsWith(root, StringComparison.Ordinal) && target + sep != root)
                    {
                        return false;
                    }
                }
            }
            finally
            {
                // Closing in finally releases the archive even when the loop returns early on a
                // bad entry.
                zip.Close();
            }
            return true;
        }
        catch (Exception e)
        {
            Debug.Log("EntriesStayInside error : " + e.Message);
            return false;
        }
    }
    public event ProgressCallBackDelegate ProgressCallBack;
    void CreateFile(string path, string name, byte[] info, int length)
    {
        Debug.Log("CreateFile path : " + path + " length = " + length);
        FileInfo file = new FileInfo(path + "/temp.zip");
        Stream sw;
        if (file.Exists == false)
        {
            sw = file.Create();
        }
        else
        {
            file.Delete();
            sw = file.Create();
        }

        sw.Write(info, 0, length);
        sw.Close();
        sw.Dispose();
    }
}
