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
            return GlobalDataHandle.token;
        }
        set
        {
            GlobalDataHandle.token = value;
        }
    }

    public static string Sign
    {
        get
        {
            return GlobalDataHandle.sign;
        }
        set
        {
            GlobalDataHandle.sign = value;
        }
    }

    public static bool Online
    {
        get
        {
            return GlobalDataHandle.online;
        }
        set
        {
            GlobalDataHandle.online = value;
        }
    }

    public static bool Outline
    {
        get
        {
            return GlobalDataHandle.outline;
        }
        set
        {
            GlobalDataHandle.outline = value;
        }
    }

    public static UserPreferenceUtil getUserPreferenceUtil
    {
        get
        {
            if (GlobalDataHandle.userPreferenceUtil == null)
            {
                GlobalDataHandle.userPreferenceUtil = new UserPreferenceUtil();
            }
            return GlobalDataHandle.userPreferenceUtil;
        }
    }

    public static int SelectedCourse
    {
        get
        {
            return GlobalDataHandle.curChoiceCourse;
        }
        set
        {
            GlobalDataHandle.curChoiceCourse = value;
        }
    }

    public static int SelectedBook
    {
        get
        {
            return GlobalDataHandle.curBook;
        }
        set
        {
            GlobalDataHandle.curBook = value;
        }
    }

    public static int SelectedDiffcultID
    {
        get
        {
            return GlobalDataHandle.curDiffcultID;
        }
        set
        {
            GlobalDataHandle.curDiffcultID = value;
        }
    }

    public static int SelectedMusicIndex
    {
        get
        {
            return GlobalDataHandle.curMusicIndex;
        }
        set
        {
            GlobalDataHandle.curMusicIndex = value;
        }
    }

    public static CommonInformation.ConnectType ConnectType
    {
        get
        {
            return GlobalDataHandle.connectType;
        }
        set
        {
            GlobalDataHandle.connectType = value;
        }
    }

    public static MusicNotice SelectedMusicNotice
    {
        get
        {
            if (GlobalDataHandle.musicNotice == null)
            {
                GlobalDataHandle.musicNotice = new MusicNotice();
                GlobalDataHandle.musicNotice.type = PRATICE_TYPE.NORMAL;
                GlobalDataHandle.musicNotice.book = GlobalDataHandle.curBook;
                GlobalDataHandle.musicNotice.course = GlobalDataHandle.curChoiceCourse;
                GlobalDataHandle.musicNotice.index = GlobalDataHandle.curMusicIndex;
            }
            return GlobalDataHandle.musicNotice;
        }
        set
        {
            GlobalDataHandle.musicNotice = value;
        }
    }

    public static void LoginOutReSetData()
    {
        GlobalDataHandle.curBook = 1;
        GlobalDataHandle.curMusicIndex = 0;
        GlobalDataHandle.curDiffcultID = 0;
        GlobalDataHandle.curChoiceCourse = 1;
        ScrollBgController.initPos = false;
        CourseController.needGotoMyPos = false;
    }

    public static string CurLoginUser
    {
        get
        {
            return GlobalDataHandle.userName;
        }
        set
        {
            GlobalDataHandle.userName = value;
        }
    }

    public static string CurLoginUserClass
    {
        get
        {
            return GlobalDataHandle.userClass;
        }
        set
        {
            GlobalDataHandle.userClass = value;
        }
    }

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
        return GlobalDataHandle.vesion;
    }

    public static LKConfig MyConfig
    {
        get
        {
            return GlobalDataHandle.lkConfig;
        }
        set
        {
            GlobalDataHandle.lkConfig = value;
        }
    }

    public static string CurShowVersion
    {
        get
        {
            return GlobalDataHandle.showVersion;
        }
        set
        {
            GlobalDataHandle.showVersion = value;
        }
    }
}
