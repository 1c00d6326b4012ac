/*
 * Holds app-wide session state as static fields: credentials, online flags, the current course,
 * book, difficulty and music selection, the active device connection, user identity and version
 * info. State lasts for the process lifetime and is reset only by explicit calls such as
 * `LoginOutReSetData`. `CommonInformation` writes `ConnectType`, and other code reads it to learn
 * which transport is live.
 */
using UnityEngine;

public static class GlobalDataHandle
{
    public static string name = "GlobalDataHandle";

    private static string token = "YOUR_API_TOKEN";

    private static string sign = "YOUR_API_SIGN";

    private static bool online;

    private static bool outline;

    private static UserPreferenceUtil userPreferenceUtil;

    private static int curChoiceCourse = 1;

    private static int curBook = 1;

    private static int curDiffcultID = 1;

    private static int curMusicIndex;

    /// <summary>
    /// Starts as NONE, the enum's default value, until a connection listener changes it.
    /// </summary>
    private static CommonInformation.ConnectType connectType;

    public static string userName = string.Empty;

    public static string userClass = string.Empty;

    private static MusicNotice musicNotice;

    public static int vesion;

    public static LKConfig lkConfig;

    public static string showVersion = "1.0.0";

    public static string Token
    {
        get
        {
            return token;
        }
        set
        {
            token = value;
        }
    }

    public static string Sign
    {
        get
        {
            return sign;
        }
        set
        {
            sign = value;
        }
    }

    public static bool Online
    {
        get
        {
            return online;
        }
        set
        {
            online = value;
        }
    }

    public static bool Outline
    {
        get
        {
            return outline;
        }
        set
        {
            outline = value;
        }
    }

    /// <summary>
    /// Creates the `UserPreferenceUtil` lazily on first read and then returns that same instance on
    /// every later read.
    /// </summary>
    public static UserPreferenceUtil getUserPreferenceUtil
    {
        get
        {
            if (userPreferenceUtil == null)
            {
                userPreferenceUtil = new UserPreferenceUtil();
            }
            return userPreferenceUtil;
        }
    }

    public static int SelectedCourse
    {
        get
        {
            return curChoiceCourse;
        }
        set
        {
            curChoiceCourse = value;
        }
    }

    public static int SelectedBook
    {
        get
        {
            return curBook;
        }
        set
        {
            curBook = value;
        }
    }

    public static int SelectedDiffcultID
    {
        get
        {
            return curDiffcultID;
        }
        set
        {
            curDiffcultID = value;
        }
    }

    public static int SelectedMusicIndex
    {
        get
        {
            return curMusicIndex;
        }
        set
        {
            curMusicIndex = value;
        }
    }

    public static CommonInformation.ConnectType ConnectType
    {
        get
        {
            return connectType;
        }
        set
        {
            connectType = value;
        }
    }

    /// <summary>
    /// Built lazily from the selections current at the first read. Changing `SelectedBook`,
    /// `SelectedCourse` or `SelectedMusicIndex` later does not update the cached notice unless a
    /// new one is assigned. For example, if the first read happens with book 2 and index 5, the
    /// notice keeps those values.
    /// </summary>
    public static MusicNotice SelectedMusicNotice
    {
        get
        {
            if (musicNotice == null)
            {
                musicNotice = new MusicNotice();
                musicNotice.type = PRATICE_TYPE.NORMAL;
                musicNotice.book = curBook;
                musicNotice.course = curChoiceCourse;
                musicNotice.index = curMusicIndex;
            }
            return musicNotice;
        }
        set
        {
            musicNotice = value;
        }
    }

    /// <summary>
    /// Resets book and course to 1, and music index and difficulty to 0, and clears two
    /// controllers' position flags. The cached `SelectedMusicNotice`, the connection type, the
    /// credentials and the user names are left unchanged.
    /// </summary>
    public static void LoginOutReSetData()
    {
        curBook = 1;
        curMusicIndex = 0;
        curDiffcultID = 0;
        curChoiceCourse = 1;
        ScrollBgController.initPos = false;
        CourseController.needGotoMyPos = false;
    }

    public static string CurLoginUser
    {
        get
        {
            return userName;
        }
        set
        {
            userName = value;
        }
    }

    public static string CurLoginUserClass
    {
        get
        {
            return userClass;
        }
        set
        {
            userClass = value;
        }
    }

    /// <summary>
    /// Returns "ios" or "android", falling back to "other" for editor and desktop players.
    /// </summary>
    public static string GetDevtype()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return "ios";
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            return "android";
        }
        return "other";
    }

    /// <summary>
    /// Returns the numeric channel as a string: "1" for iOS, "2" for Android, "0" otherwise.
    /// </summary>
    public static string GetChannel()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return "1";
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            return "2";
        }
        return "0";
    }

    public static int GetVesion()
    {
        return vesion;
    }

    public static LKConfig MyConfig
    {
        get
        {
            return lkConfig;
        }
        set
        {
            lkConfig = value;
        }
    }

    public static string CurShowVersion
    {
        get
        {
            return showVersion;
        }
        set
        {
            showVersion = value;
        }
    }
}
