using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CalrenorUtils
{
	/// <summary>
	/// What happened to a note at this point of the time line.
	/// </summary>
	public class InputCheckInfo
	{
		// The note's time has come: the cursor moves to it.
		public bool cursorTrigger;
		// The note is over (and, when checked, judged).
		public bool lastTrigger;
		// Every note is over; sent once, with the last note.
		public bool endOfScore;
	}

	/// <summary>
	/// One note or rest of the score while it is played, in time order (next).
	/// </summary>
	public class NoteObject
	{
		public ScoreDbNote dbNote;
		// The note's measure number.
		public int idxMeasure;
		public bool isLastNote;
		public NoteObject next;
		public NoteMark mark;
		// Checked against the player's keys (false: played for the student).
		public bool isInputType;
		public bool isRest;
		// Set when the note is over: a checked note that was not played right.
		public bool _toneFault;
		// Milliseconds from the start of the piece.
		internal int startTime;
		internal int endTime;

		internal bool started;
		internal bool played;
		internal bool judged;
		internal bool finished;
	}

	/// <summary>
	/// Follows the time line of a score, moves the cursor from note to note and checks the notes
	/// the player must play against the keyboard's key messages.
	/// </summary>
	public class PlayControl
	{
		public enum WAIT_STATUS
		{
			// The time line goes on whether or not the player has played.
			NOWAIT
		}

		public enum CHECK_FLAG
		{
			// Both the key and the time it goes down are checked.
			TIME
		}

		public enum INPUT_LEVEL
		{
			// A key counts within EasyWindow ms either side of the note's start.
			EASY
		}

		public delegate void NoteListener(NoteObject note, InputCheckInfo info);
		// The screen passes no key listener; the type only fills the constructor's place.
		public delegate void KeyListener(KeyboardMapItem key);

		public const int EasyWindow = 300;

		// Only one score is played at a time: a new PlayControl retires the one before it.
		private static PlayControl active;

		private List<NoteObject> notes = new List<NoteObject>();
		private NoteListener noteListener;
		private Dictionary<int, KeyboardMapItem> keyMap = new Dictionary<int, KeyboardMapItem>();
		private int totleTime;
		private int timeLine;
		private bool playing;
		private bool listening;
		private bool endSent;
		private int finishedCount;

		/// <summary>
		/// Builds the notes with their times at scoreInfo.tempo (beats per minute) and their marks
		/// on the page images. The mark prefab needs an Image; it gets a NoteMark if it has none.
		/// </summary>
		public PlayControl(ScoreDbScoreInfo scoreInfo, List<ScoreDbTimeline> timeline, List<ScoreDbMeasure> measures,
			List<ScoreDbNote> dbNotes, GameObject notePrefab, GameObject noteMarkPrefab, List<RawImage> pages,
			NoteListener noteListener, KeyListener keyListener)
		{
			if (active != null)
			{
				active.Release();
			}
			active = this;
			this.noteListener = noteListener;

			float msPerBeat = 60000f / scoreInfo.tempo;
			Dictionary<int, float> measureStart = new Dictionary<int, float>();
			float endBeat = 0;
			foreach (ScoreDbTimeline item in timeline)
			{
				measureStart[item.measureNum] = item.startBeat;
				endBeat = System.Math.Max(endBeat, item.startBeat + item.beats);
			}
			Dictionary<int, ScoreDbMeasure> measureByNum = new Dictionary<int, ScoreDbMeasure>();
			foreach (ScoreDbMeasure measure in measures)
			{
				measureByNum[measure.number] = measure;
			}
			int staffCount = 1;
			foreach (ScoreDbNote dbNote in dbNotes)
			{
				staffCount = System.Math.Max(staffCount, dbNote.staff);
			}

			foreach (ScoreDbNote dbNote in dbNotes)
			{
				float measureBeat = measureStart[dbNote.measureNum];
				NoteObject note = new NoteObject();
				note.dbNote = dbNote;
				note.idxMeasure = dbNote.measureNum;
				note.isRest = dbNote.rest;
				note.startTime = (int)System.Math.Round((measureBeat + dbNote.startBeat) * msPerBeat);
				note.endTime = (int)System.Math.Round((measureBeat + dbNote.startBeat + dbNote.beats) * msPerBeat);
				ScoreDbMeasure measure = measureByNum[dbNote.measureNum];
				note.mark = MakeMark(noteMarkPrefab, pages[measure.page - 1], scoreInfo.pageHeight, measure, dbNote, staffCount);
				if (notes.Count > 0)
				{
					notes[notes.Count - 1].next = note;
				}
				notes.Add(note);
				totleTime = System.Math.Max(totleTime, note.endTime);
			}
			if (notes.Count > 0)
			{
				notes[notes.Count - 1].isLastNote = true;
			}
			totleTime = System.Math.Max(totleTime, (int)System.Math.Round(endBeat * msPerBeat));
		}

		/// <summary>
		/// The length of the score in ms.
		/// </summary>
		public int TotleTime
		{
			get { return totleTime; }
		}

		/// <summary>
		/// Ms since the start of the piece; setting it sends the notes' events that are due.
		/// </summary>
		public int TimeLine
		{
			get { return timeLine; }
			set
			{
				timeLine = value;
				if (playing)
				{
					Advance();
				}
			}
		}

		/// <summary>
		/// modeArr has one array per staff, indexed by measure number: -1 marks a measure played
		/// for the student, not checked.
		/// </summary>
		public void SetInputInfo(List<int[]> modeArr, Dictionary<int, KeyboardMapItem> keyMap, WAIT_STATUS waitStatus, CHECK_FLAG checkFlag, INPUT_LEVEL level)
		{
			foreach (NoteObject note in notes)
			{
				note.isInputType = modeArr[note.dbNote.staff - 1][note.dbNote.measureNum] != -1;
			}
		}

		/// <summary>
		/// Starts the score from time 0: every note is reset and the keyboard is listened to.
		/// </summary>
		public void Play()
		{
			foreach (NoteObject note in notes)
			{
				note.started = false;
				note.played = false;
				note.judged = false;
				note.finished = false;
				note._toneFault = false;
				if (note.mark != null)
				{
					note.mark.SetNormalColor();
				}
			}
			foreach (KeyboardMapItem key in keyMap.Values)
			{
				key.status = false;
			}
			finishedCount = 0;
			endSent = false;
			timeLine = 0;
			if (!listening)
			{
				CommonInformation.Instance.GetKeyboardMessageEvent += OnKeyboardMessage;
				listening = true;
			}
			playing = true;
		}

		private void Advance()
		{
			for (int i = 0; i < notes.Count && playing; i++)
			{
				NoteObject note = notes[i];
				if (!note.started && timeLine >= note.startTime)
				{
					note.started = true;
					Raise(note, true, false, false);
				}
				bool isChecked = note.isInputType && !note.isRest;
				if (isChecked && !note.judged && timeLine > note.startTime + EasyWindow)
				{
					note.judged = true;
					if (note.mark != null)
					{
						note.mark.SetWrongColor();
					}
				}
				// A short note stays open until its window has closed.
				if (note.started && !note.finished && timeLine >= System.Math.Max(note.endTime, note.startTime + EasyWindow))
				{
					note.finished = true;
					note._toneFault = isChecked && !note.played;
					finishedCount++;
					Raise(note, false, true, false);
				}
			}
			if (playing && !endSent && notes.Count > 0 && finishedCount == notes.Count)
			{
				endSent = true;
				playing = false;
				Raise(notes[notes.Count - 1], false, false, true);
			}
		}

		private void Raise(NoteObject note, bool cursor, bool last, bool end)
		{
			if (noteListener == null)
			{
				return;
			}
			InputCheckInfo info = new InputCheckInfo();
			info.cursorTrigger = cursor;
			info.lastTrigger = last;
			info.endOfScore = end;
			noteListener(note, info);
		}

		// keyids: the MIDI numbers of the keys held down, comma separated ("" when none).
		private void OnKeyboardMessage(string keyids)
		{
			HashSet<int> down = new HashSet<int>();
			if (!string.IsNullOrEmpty(keyids))
			{
				foreach (string part in keyids.Split(','))
				{
					int id;
					if (int.TryParse(part.Trim(), out id))
					{
						down.Add(id);
					}
				}
			}
			foreach (KeyboardMapItem key in keyMap.Values)
			{
				if (key.status && !down.Contains(key.keyID))
				{
					key.status = false;
				}
			}
			foreach (int id in down)
			{
				KeyboardMapItem key;
				if (!keyMap.TryGetValue(id, out key))
				{
					key = new KeyboardMapItem();
					key.keyID = id;
					keyMap[id] = key;
				}
				if (!key.status)
				{
					key.status = true;
					if (playing)
					{
						MatchKey(id);
					}
				}
			}
		}

		// The unjudged checked note of this pitch whose window holds the present time, nearest first.
		private void MatchKey(int pitch)
		{
			NoteObject best = null;
			foreach (NoteObject note in notes)
			{
				int distance = System.Math.Abs(timeLine - note.startTime);
				if (note.isInputType && !note.isRest && !note.judged && note.dbNote.pitch == pitch && distance <= EasyWindow
					&& (best == null || distance < System.Math.Abs(timeLine - best.startTime)))
				{
					best = note;
				}
			}
			if (best == null)
			{
				return;
			}
			best.played = true;
			best.judged = true;
			if (best.mark != null)
			{
				best.mark.SetRightColor();
			}
		}

		private static NoteMark MakeMark(GameObject prefab, RawImage page, float pageHeight, ScoreDbMeasure measure, ScoreDbNote dbNote, int staffCount)
		{
			GameObject go = Object.Instantiate(prefab);
			go.transform.SetParent(page.transform, false);
			NoteMark mark = go.GetComponent<NoteMark>();
			if (mark == null)
			{
				mark = go.AddComponent<NoteMark>();
			}
			if (mark.image == null)
			{
				mark.image = go.GetComponent<Image>();
				if (mark.image == null)
				{
					mark.image = go.AddComponent<Image>();
				}
			}
			// Page pixels to the page image's units; y goes down the page, below the note's staff.
			float scale = page.rectTransform.sizeDelta.y / pageHeight;
			float y = measure.top_y + measure.height * System.Math.Max(dbNote.staff, 1) / staffCount;
			mark.image.rectTransform.anchoredPosition = new Vector2((measure.left_x + dbNote.x) * scale, -y * scale);
			mark.SetNormalColor();
			return mark;
		}

		// Stops listening and removes the marks.
		private void Release()
		{
			playing = false;
			if (listening)
			{
				CommonInformation.Instance.GetKeyboardMessageEvent -= OnKeyboardMessage;
				listening = false;
			}
			foreach (NoteObject note in notes)
			{
				if (note.mark != null)
				{
					Object.Destroy(note.mark.gameObject);
					note.mark = null;
				}
			}
		}
	}
}
