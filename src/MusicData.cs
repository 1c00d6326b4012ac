/*
 * Builds the file paths for one score from its book, course and item indices, and declares a
 * record for an assigned piece. All paths share one base path under the persistent data folder.
 * Page images are found by checking numbered files in turn.
 */
using System.Collections.Generic;
using MusicXml;
using UnityEngine;

public class MusicResourcePath
{
	public string xmlPath;
	public string mp3Path;
	public string dbPath;
	public List<string> pngList = new List<string>();

	public static MusicResourcePath GetMusicResourcePath(int bookIndex, int courseIndex, int itemIndex)
	{
		MusicResourcePath musicR_path = new MusicResourcePath();
		// For example, indices 1, 2, 3 give /Config0102/Book1Score0203; the book number is padded
		// only in the folder name.
		string path = Application.persistentDataPath + string.Format("/Config{0:d2}{1:d2}/Book{0}Score{1:d2}{2:d2}", bookIndex, courseIndex, itemIndex);
		musicR_path.xmlPath = path + ".xml";
		musicR_path.mp3Path = path + ".mp3";
		musicR_path.dbPath = path + ".db";

		int pageCnt = 1;
		// Pages are checked from _01 upward and the loop stops at the first missing file, so later
		// pages after a gap are never listed.
		while(true) {
			string pa = string.Format("{0:d2}", pageCnt);
			string png_path = path + "_" + pa + ".png";
			if(Tool.CheckFile(png_path)) {
				musicR_path.pngList.Add(png_path);
				++pageCnt;
			} else {
				break;
			}
		}

		return musicR_path;
	}
}

public class MusicNotice
{
	public string name = string.Empty;
	public string beginTime = string.Empty;
	public string endTime = string.Empty;
	public int progress;
	public int times;
	public int homeworkID;

	public PRATICE_TYPE type;
	public int book;
	public int course;
	public int index;
}
