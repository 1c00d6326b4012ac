/*
 * Checks the app shell: the splash screen's timing and screen-sleep setting, unpacking of the
 * bundled course on first run only, and a loading screen whose progress bar only fills up before
 * it opens its target.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Driver;
using UnityEngine.UI;
using Xunit;

public class ShellTests
{
    [Fact]
    public void SplashKeepsTheScreenAwakeAndOpensTheChooserAfterTwoSeconds()
    {
        Player.Fresh();
        Engine.LoadScene("LogoScene");

        Player.Run(1.9f);
        Assert.Equal("LogoScene", Engine.SceneName);
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        // The chooser opens between 1.9 s and 2.1 s.
        Player.Run(0.2f);
        Assert.Equal("ChoiceClassScene", Engine.SceneName);
    }

    [Fact]
    public void FirstRunUnpacksTheBundledCourseAndLaterRunsLeaveItAlone()
    {
        string data = Player.Fresh();
        Engine.LoadScene("LogoScene");
        Player.Run(0.1f);
        Assert.True(File.Exists(data + "/Config0101/course.json"));
        Assert.True(File.Exists(data + "/Config0101/Book1Score0101.db"));

        File.Delete(data + "/Config0101/Book1Score0101.db");
        Engine.LoadScene("LogoScene");
        Player.Run(0.1f);
        // The deleted file stays missing, so a second run does not unpack again.
        Assert.False(File.Exists(data + "/Config0101/Book1Score0101.db"));
    }

    [Fact]
    public void LoadingScreenFillsItsProgressAndOpensTheTarget()
    {
        Player.Fresh();
        Engine.LoadScene("ChoiceClassScene");
        LoadManager.LoadLoadingScene("RankScene");
        Engine.Frame(0.02f);
        Assert.Equal("LoadingScene", Engine.SceneName);
        Image progress = Host.Find("ProgressImage").GetComponent<Image>();

        float last = 0f;
        for (int i = 0; i < 100 && Engine.SceneName == "LoadingScene"; i++)
        {
            // Across up to 100 frames of 0.02 s, the fill amount never drops and ends at 1 once
            // RankScene opens.
            Assert.True(progress.fillAmount >= last);
            last = progress.fillAmount;
            Engine.Frame(0.02f);
        }
        Assert.Equal("RankScene", Engine.SceneName);
        Assert.Equal(1f, progress.fillAmount);
    }
}
