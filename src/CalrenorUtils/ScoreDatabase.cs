using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace CalrenorUtils
{
	/// <summary>
	/// Reads a piece's score database (SQLite). Its tables:
	///   score_info(page_height REAL)                       one row
	///   measure(number INTEGER, page INTEGER, system INTEGER,
	///           left_x REAL, top_y REAL, width REAL, height REAL)
	///   timeline(measure_num INTEGER, start_beat REAL, beats REAL)
	///   note(measure_num INTEGER, staff INTEGER, pitch INTEGER, rest INTEGER,
	///        x REAL, start_beat REAL, beats REAL)
	/// Coordinates are pixels of the page image, y downwards; page and system are 1-based, system
	/// within its page. A note's x is from its measure's left_x. The timeline gives each measure's
	/// start from the beginning of the piece; a note's start_beat is from its measure's start.
	/// Beats are the time signature's beat unit, the unit of the tempo. pitch is a MIDI note number
	/// (60 is middle C); rest is 1 for a rest.
	/// </summary>
	public class ScoreDatabase
	{
		private SqliteConnection connection;

		public ScoreDatabase(string dbPath)
		{
			SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
			builder.DataSource = dbPath;
			builder.Mode = SqliteOpenMode.ReadOnly;
			// No pooling, so closing really releases the file (a course update may replace it).
			builder.Pooling = false;
			connection = new SqliteConnection(builder.ToString());
			connection.Open();
		}

		public List<ScoreDbTimeline> GetTimeLineTable()
		{
			List<ScoreDbTimeline> list = new List<ScoreDbTimeline>();
			using (SqliteDataReader reader = Query("SELECT measure_num, start_beat, beats FROM timeline ORDER BY start_beat, measure_num"))
			{
				while (reader.Read())
				{
					ScoreDbTimeline item = new ScoreDbTimeline();
					item.measureNum = reader.GetInt32(0);
					item.startBeat = reader.GetFloat(1);
					item.beats = reader.GetFloat(2);
					list.Add(item);
				}
			}
			return list;
		}

		public List<ScoreDbMeasure> GetMeasureTable()
		{
			List<ScoreDbMeasure> list = new List<ScoreDbMeasure>();
			using (SqliteDataReader reader = Query("SELECT number, page, system, left_x, top_y, width, height FROM measure ORDER BY number"))
			{
				while (reader.Read())
				{
					ScoreDbMeasure item = new ScoreDbMeasure();
					item.number = reader.GetInt32(0);
					item.page = reader.GetInt32(1);
					item.system = reader.GetInt32(2);
					item.left_x = reader.GetFloat(3);
					item.top_y = reader.GetFloat(4);
					item.width = reader.GetFloat(5);
					item.height = reader.GetFloat(6);
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// Notes and rests in time order (measure, start, staff, pitch), numbered from 1.
		/// </summary>
		public List<ScoreDbNote> GetNoteTable()
		{
			List<ScoreDbNote> list = new List<ScoreDbNote>();
			using (SqliteDataReader reader = Query("SELECT measure_num, staff, pitch, rest, x, start_beat, beats FROM note ORDER BY measure_num, start_beat, staff, pitch"))
			{
				while (reader.Read())
				{
					ScoreDbNote item = new ScoreDbNote();
					item.number = list.Count + 1;
					item.measureNum = reader.GetInt32(0);
					item.staff = reader.GetInt32(1);
					item.pitch = reader.GetInt32(2);
					item.rest = reader.GetInt32(3) != 0;
					item.x = reader.GetFloat(4);
					item.startBeat = reader.GetFloat(5);
					item.beats = reader.GetFloat(6);
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// The page height from score_info, and the pages with their systems gathered from the
		/// measures (each system lists its measures).
		/// </summary>
		public ScoreDbScoreInfo GetScoreInfo(List<ScoreDbMeasure> measures)
		{
			ScoreDbScoreInfo info = new ScoreDbScoreInfo();
			using (SqliteDataReader reader = Query("SELECT page_height FROM score_info"))
			{
				if (reader.Read())
				{
					info.pageHeight = reader.GetFloat(0);
				}
			}

			foreach (ScoreDbMeasure measure in measures)
			{
				while (info.pages.Count < measure.page)
				{
					info.pages.Add(new PageInfo());
				}
				PageInfo page = info.pages[measure.page - 1];
				while (page.systems.Count < measure.system)
				{
					page.systems.Add(new List<ScoreDbMeasure>());
				}
				page.systems[measure.system - 1].Add(measure);
			}
			return info;
		}

		public void CloseSqlConnection()
		{
			if (connection != null)
			{
				connection.Close();
				connection.Dispose();
				connection = null;
			}
		}

		private SqliteDataReader Query(string sql)
		{
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			return command.ExecuteReader();
		}
	}

	public class ScoreDbTimeline
	{
		public int measureNum;
		public float startBeat;
		public float beats;
	}

	public class ScoreDbMeasure
	{
		public int number;
		public int page;
		public int system;
		public float left_x;
		public float top_y;
		public float width;
		public float height;
	}

	public class ScoreDbNote
	{
		public int number;
		public int measureNum;
		public int staff;
		public int pitch;
		public bool rest;
		public float x;
		public float startBeat;
		public float beats;
	}

	public class PageInfo
	{
		public List<List<ScoreDbMeasure>> systems = new List<List<ScoreDbMeasure>>();
	}

	public class ScoreDbScoreInfo
	{
		/// <summary>
		/// Beats per minute; set by the host before the score is played.
		/// </summary>
		public float tempo;
		public float pageHeight;
		public List<PageInfo> pages = new List<PageInfo>();
	}
}
