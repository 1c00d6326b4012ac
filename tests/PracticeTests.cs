/*
 * Plays the bundled piece through the practice screen and checks the praise the end panel gives,
 * demonstration playback, pause, stop and replay. One test checks PlayControl's note judging
 * directly, and another checks how ScoreDatabase reads the unpacked score. Keys go straight to
 * CommonInformation.Instance.GetKeyboardMessage, timed against AudioSettings.dspTime so that each
 * one lands on its beat.
 */
using System.Collections.Generic;
using System.IO;
using CalrenorUtils;
using Microsoft.Data.Sqlite;
using UnityEngine;
using UnityEngine.Driver;
using UnityEngine.UI;
using Xunit;

public class PracticeTests
{
    /// <summary>
    /// 60 / 90 gives a beat of about 0.667 s, which is 90 beats per minute.
    /// </summary>
    const float Beat = 60f / 90;
    // The bundled piece's new keys on each beat from its first note ("" releases all).
    static readonly string[] Right = { "60,48", "62", "64,55", "60", "64,48", "65", "67,55", "", "67,43", "65", "64,55", "62", "60,48" };

    static string Unpack()
    {
        string data = Player.Fresh();
        Engine.LoadScene("LogoScene");
        Player.Run(0.1f);
        // The piece's path without its extension; callers add .db or .xml to it.
        return data + "/Config0101/Book1Score0101";
    }

    /// <summary>The bundled piece's practice screen, opened from course info; its cursor.</summary>
    static RectTransform Open()
    {
        Unpack();
        Engine.LoadScene("CourseInfoScene");
        Player.Run(0.1f);
        Player.Click("PracticeBtn");
        Assert.True(Player.RunUntil(() => Engine.SceneName == "NormalPratice"));
        Player.Run(0.1f);
        return Host.Find("imgSystemCursor").GetComponent<Image>().rectTransform;
    }

    static bool CountIn()
    {
        Button start = Host.Find("btnStart").GetComponent<Button>();
        Player.Click("btnStart");
        // Re-enabling the start button marks the end of the count-in. The test polls in 10 ms
        // steps for up to 6 s and returns whether that happened.
        return Player.RunUntil(() => start.enabled, 6f, 0.01f);
    }

    /// <summary>Practises the bundled piece, keys[b] sent on beat b; the end panel's text.</summary>
    static string Practise(string[] keys)
    {
        Open();
        Assert.Equal("小小音阶", Host.Find("txtTitle").GetComponent<Text>().text);
        return Round(keys);
    }

    /// <summary>One round on the open practice screen, keys[b] sent on beat b; the end panel's text.</summary>
    static string Round(string[] keys)
    {
        RectTransform cursor = Host.Find("imgSystemCursor").GetComponent<Image>().rectTransform;
        float firstX = 0;
        Assert.True(CountIn());
        // TimeLine runs 150 ms behind the end of the count-in.
        double zero = AudioSettings.dspTime + 0.15;
        for (int b = 0; b < keys.Length; b++)
        {
            // Waits until beat b, for example zero + 3 × 0.667 ≈ zero + 2 s for b = 3. The lambda
            // runs inside RunUntil, so it reads the current b.
            Player.RunUntil(() => AudioSettings.dspTime >= zero + b * Beat, 1f, 0.01f);
            CommonInformation.Instance.GetKeyboardMessage(keys[b]);
            if (b == 0) firstX = cursor.anchoredPosition.x;
            // By beat 2 the cursor must have moved right, which shows that playback is advancing.
            if (b == 2) Assert.True(cursor.anchoredPosition.x > firstX);
        }
        // The end panel may take up to 15 s to appear after the last beat.
        Assert.True(Player.RunUntil(() => Host.Find("info") != null, 15f));
        return Host.Find("info").GetComponent<Text>().text;
    }

    [Fact]
    public void PractisingTheBundledPieceAllRightEarnsTheTopPraiseAndBackReturnsToTheCourse()
    {
        Assert.Equal("哇 ！你好棒！\n全部都弹对了！", Practise(Right));
        // Right holds 19 keys in all (2+1+2+1+2+1+2+0+2+1+2+1+2), and every one is shown green.
        Assert.Contains("color green  x19", Host.Show());
        Player.Click("btnEnd");
        Player.Run(0.1f);
        Assert.Equal("CourseInfoScene", Engine.SceneName);
    }

    [Fact]
    public void EndPanelWeighsRightAgainstWrongNotes()
    {
        // Sending no keys gives the lowest praise. btnAgain removes the panel and starts a new
        // round on the same screen.
        Assert.Equal("请继续努力哦！", Practise(new string[0]));
        Player.Click("btnAgain");
        Assert.Null(Host.Find("info"));
        Assert.Equal("哇 ！你好棒！\n全部都弹对了！", Round(Right));
        string[] lateWrong = (string[])Right.Clone();
        // Beats 9 and 10 lose 65 and 64,55, so 16 of the 19 notes are right and the middle praise
        // follows.
        lateWrong[9] = lateWrong[10] = "72";
        Assert.Equal("你真棒！", Practise(lateWrong));
    }

    [Fact]
    public void DemonstrationPlaysUncheckedEndsByItselfAndStopsOnASecondPress()
    {
        Open();
        Player.Click("btnPlayback");
        // During playback the panel stays hidden for at least 15 s and comes back within 3 s more.
        // All 21 notes stay clear because nothing is judged, and no end panel opens.
        Assert.Null(Host.Find("panelPlay"));
        Player.Run(15f);
        Assert.Null(Host.Find("panelPlay"));
        Assert.True(Player.RunUntil(() => Host.Find("panelPlay") != null, 3f));
        Assert.Contains("color clear  x21", Host.Show());
        Assert.Null(Host.Find("info"));

        Player.Click("btnPlayback");
        Player.Run(1f);
        // A second press within a second stops playback, so the panel returns at once and stays
        // for the next 17 s.
        Player.Click("btnPlayback");
        Assert.NotNull(Host.Find("panelPlay"));
        Player.Run(17f);
        Assert.NotNull(Host.Find("panelPlay"));
    }

    [Fact]
    public void PauseHoldsTheCursorResumeGoesOnStopResetsAndReplayCountsInAgain()
    {
        RectTransform cursor = Open();
        Vector2 first = cursor.anchoredPosition;
        Assert.True(CountIn());
        Player.Run(1f);
        Player.Click("btnStart");
        Vector2 paused = cursor.anchoredPosition;
        Player.Run(2f);
        Assert.Equal(paused, cursor.anchoredPosition);
        Player.Click("btnStart");
        Player.Run(1f);
        Assert.NotEqual(paused, cursor.anchoredPosition);
        Player.Click("btnStop");
        // Stop puts the cursor back where the screen opened.
        Assert.Equal(first, cursor.anchoredPosition);
        Player.Click("btnReplay");
        // Replay counts in again, and start1Arr0 only appears after 0.6 s.
        Assert.Null(Host.Find("start1Arr0"));
        Player.Run(0.6f);
        Assert.NotNull(Host.Find("start1Arr0"));
    }

    [Fact]
    public void OnlyCheckedKeysInTheirWindowAreRightAndTheEndComesOnce()
    {
        Player.Fresh();
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.BLUETOOTH;
        // Measure 1 (checked): 60 62 64 65, a beat each at 60 bpm; measure 2 (played for the student): 67.
        List<ScoreDbNote> notes = new List<ScoreDbNote>();
        int[] pitches = { 60, 62, 64, 65, 67 };
        for (int i = 0; i < 5; i++)
            notes.Add(new ScoreDbNote { number = i + 1, measureNum = i / 4 + 1, staff = 1, pitch = pitches[i], startBeat = i % 4, beats = 1 });
        List<ScoreDbTimeline> timeline = new List<ScoreDbTimeline> { new ScoreDbTimeline { measureNum = 1, beats = 4 }, new ScoreDbTimeline { measureNum = 2, startBeat = 4, beats = 4 } };
        List<ScoreDbMeasure> measures = new List<ScoreDbMeasure> { new ScoreDbMeasure { number = 1, page = 1 }, new ScoreDbMeasure { number = 2, page = 1 } };
        GameObject mark = new GameObject("mark");
        mark.AddComponent<Image>();
        string seen = "";
        PlayControl pc = new PlayControl(new ScoreDbScoreInfo { tempo = 60, pageHeight = 1000 }, timeline, measures,
            notes, null, mark, new List<RawImage> { new GameObject("page").AddComponent<RawImage>() }, (n, info) =>
            {
                // Each note's last trigger records its pitch with v for right, x for wrong or -
                // for unchecked, and the end of the score records end.
                if (info.lastTrigger) seen += n.dbNote.pitch + (n.isInputType ? n._toneFault ? "x " : "v " : "- ");
                if (info.endOfScore) seen += "end";
            }, null);
        pc.SetInputInfo(new List<int[]> { new[] { 0, 0, -1 } }, null, PlayControl.WAIT_STATUS.NOWAIT, PlayControl.CHECK_FLAG.TIME, PlayControl.INPUT_LEVEL.EASY);
        // At 60 bpm a beat is 1000 ms, so two 4-beat measures give 8000.
        Assert.Equal(8000, pc.TotleTime);
        // On time; 400 ms late; the wrong key; 200 ms early; nothing for the unchecked note.
        Dictionary<int, string> keys = new Dictionary<int, string> { { 100, "60" }, { 1400, "62" }, { 2000, "61" }, { 2800, "65" } };
        pc.Play();
        for (int t = 0; t <= 6000; t += 50)
        {
            pc.TimeLine = t;
            // The loop drives TimeLine by hand in 50 ms steps. It puts 60 at 0 ms, 62 at 1000, 64
            // at 2000, 65 at 3000 and 67 at 4000.
            if (keys.ContainsKey(t)) CommonInformation.Instance.GetKeyboardMessage(keys[t]);
        }
        pc.TimeLine = 7000;
        // 65 pressed 200 ms early counts as right, while 62 pressed 400 ms late counts as wrong.
        // Jumping to 7000 still yields end only once.
        Assert.Equal("60v 62x 64x 65v 67- end", seen);
    }

    [Fact]
    public void ScoreDatabaseGathersMeasuresIntoPagesAndSystemsAndNumbersNotesInTimeOrder()
    {
        string piece = Unpack();
        // Pooling=false lets the connection really close, so that ScoreDatabase can open the same
        // file afterwards.
        using (SqliteConnection c = new SqliteConnection("Data Source=" + piece + ".db;Pooling=false"))
        {
            c.Open();
            SqliteCommand move = c.CreateCommand();
            // Moving measure 4 to page 2 gives a second page to group.
            move.CommandText = "UPDATE measure SET page = 2, system = 1 WHERE number = 4";
            move.ExecuteNonQuery();
        }
        ScoreDatabase db = new ScoreDatabase(piece + ".db");
        List<ScoreDbMeasure> measures = db.GetMeasureTable();
        List<ScoreDbNote> notes = db.GetNoteTable();
        ScoreDbScoreInfo info = db.GetScoreInfo(measures);
        db.CloseSqlConnection();

        Assert.Equal(new[] { 1, 2, 3, 4 }, measures.ConvertAll(m => m.number));
        Assert.Equal(1000f, info.pageHeight);
        // Page 1 holds two systems, measures 1 and 2 and then measure 3. Page 2 holds measure 4
        // alone.
        Assert.Equal(new[] { 2, 1 }, info.pages.ConvertAll(p => p.systems.Count));
        Assert.Equal(new[] { measures[0], measures[1] }, info.pages[0].systems[0]);
        Assert.Equal(new[] { measures[2] }, info.pages[0].systems[1]);
        Assert.Equal(new[] { measures[3] }, info.pages[1].systems[0]);
        for (int i = 0; i < notes.Count; i++)
        {
            Assert.Equal(i + 1, notes[i].number);
            // Note numbers run 1..n and never go back in time, ordered by the key measureNum × 8 +
            // startBeat.
            if (i > 0) Assert.True(notes[i].measureNum * 8 + notes[i].startBeat >= notes[i - 1].measureNum * 8 + notes[i - 1].startBeat);
        }
        // The .xml and the .db hold the same notes.
        Assert.Equal(File.ReadAllText(piece + ".xml").Split("<pitch>").Length - 1, notes.FindAll(n => !n.rest).Count);
    }
}
