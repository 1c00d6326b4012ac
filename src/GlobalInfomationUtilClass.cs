using UnityEngine;

public class GlobalInfomationUtilClass : MonoBehaviour
{
    private static string dns = "app-service.example";

    private static string updateDns = "app-service.example";

    private static string port = "80";

    private static string updatePort = "80";

    private static string baseUrl = string.Concat(new string[]
    {
        "http://",
        GlobalInfomationUtilClass.dns,
        ":",
        GlobalInfomationUtilClass.port,
        "/"
    });

    private static string logingURL = GlobalInfomationUtilClass.baseUrl + "login";

    private static string userDataURL = GlobalInfomationUtilClass.baseUrl + "app/child/info";

    private static string homeworkURL = GlobalInfomationUtilClass.baseUrl + "app/homework/daily";

    private static string signURL = GlobalInfomationUtilClass.baseUrl + "app/bonus_point/daily/gain";

    private static string signHistoryURL = GlobalInfomationUtilClass.baseUrl + "app/bonus_point/daily/history";

    private static string practiceMusicURL = GlobalInfomationUtilClass.baseUrl + "app/bonus_point/practice/gain";

    private static string homeworkUploadURL = GlobalInfomationUtilClass.baseUrl + "app/homework/upload";

    private static string checkVesionUrl = GlobalInfomationUtilClass.baseUrl + "upgrade";

    private static string lkConfigUrl = GlobalInfomationUtilClass.baseUrl + "book";

    private static string courseUpdateUrl = GlobalInfomationUtilClass.baseUrl + "song";

    private static string verifyUrl = GlobalInfomationUtilClass.baseUrl + "verify";

    private static string autoLoginUrl = GlobalInfomationUtilClass.baseUrl + "auto-login";

    private static string onlineUrl = GlobalInfomationUtilClass.baseUrl + "online";

    private static string registerUrl = GlobalInfomationUtilClass.baseUrl + "register";

    public static string LogingURL
    {
        get
        {
            return GlobalInfomationUtilClass.logingURL;
        }
    }

    public static string UserDataURL
    {
        get
        {
            return GlobalInfomationUtilClass.userDataURL;
        }
    }

    public static string HomeworkURL
    {
        get
        {
            return GlobalInfomationUtilClass.homeworkURL;
        }
    }

    public static string SignURL
    {
        get
        {
            return GlobalInfomationUtilClass.signURL;
        }
    }

    public static string SignHistoryURL
    {
        get
        {
            return GlobalInfomationUtilClass.signHistoryURL;
        }
    }

    public static string PracticeMusicURL
    {
        get
        {
            return GlobalInfomationUtilClass.practiceMusicURL;
        }
    }

    public static string HomeworkUploadURL
    {
        get
        {
            return GlobalInfomationUtilClass.homeworkUploadURL;
        }
    }

    public static string CheckVesionUrl
    {
        get
        {
            return GlobalInfomationUtilClass.checkVesionUrl;
        }
    }

    public static string LKConfigUrl
    {
        get
        {
            return GlobalInfomationUtilClass.lkConfigUrl;
        }
    }

    public static string CourseUpdateUrl
    {
        get
        {
            return GlobalInfomationUtilClass.courseUpdateUrl;
        }
    }

    public static string VerifyUrl
    {
        get
        {
            return GlobalInfomationUtilClass.verifyUrl;
        }
    }

    public static string AutoLoginUrl
    {
        get
        {
            return GlobalInfomationUtilClass.autoLoginUrl;
        }
    }

    public static string OnlineUrl
    {
        get
        {
            return GlobalInfomationUtilClass.onlineUrl;
        }
    }

    public static string RegisterUrl
    {
        get
        {
            return GlobalInfomationUtilClass.registerUrl;
        }
    }
}
