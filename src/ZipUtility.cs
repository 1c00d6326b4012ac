using System;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

public class ZipUtility
{
    /// <summary>
    /// Unpacks every entry of the zip, folders included, into outputDir. Returns false when the
    /// archive could not be unpacked.
    /// </summary>
    public static bool UnzipFile(string zipPath, string outputDir, string password = null, string fileFilter = null, string directoryFilter = null)
    {
        try
        {
            FastZip fastZip = new FastZip();
            fastZip.Password = password;
            fastZip.CreateEmptyDirectories = true;
            fastZip.ExtractZip(zipPath, outputDir, FastZip.Overwrite.Always, null, fileFilter, directoryFilter, true);
            return true;
        }
        catch (Exception e)
        {
            Debug.Log("UnzipFile error : " + e.Message);
            return false;
        }
    }
}
