/*
 * Builds every server endpoint URL once, at type initialisation, by appending a fixed path to a
 * shared base address. The class exposes the results through read-only static properties. Since
 * nothing can reassign the fields, the host and port are fixed at compile time.
 */
using UnityEngine;

public class GlobalInfomationUtilClass : MonoBehaviour
{
    private static string dns = "app-service.example";

    private static string updateDns = "app-service.example";

    private static string port = "80";

    private static string updatePort = "80";

    private static string baseUrl = "http://" + dns + ":" + port + "/";

    private static string logingURL = baseUrl + "login";

    private static string userDataURL = baseUrl + "app/child/info";

    private static string homeworkURL = baseUrl + "app/homework/daily";

    private static string signURL = baseUrl + "app/bonus_point/daily/gain";

    private static string signHistoryURL = baseUrl + "app/bonus_point/daily/history";

    private static string practiceMusicURL = baseUrl + "app/bonus_point/practice/gain";

    private static string homeworkUploadURL = baseUrl + "app/homework/upload";

    private static string checkVesionUrl = baseUrl + "upgrade";

    private static string lkConfigUrl = baseUrl + "book";

    private static string courseUpdateUrl = baseUrl + "song";

    private static string verifyUrl = baseUrl + "verify";

    private static string autoLoginUrl = baseUrl + "auto-login";

    private static string onlineUrl = baseUrl + "online";

    private static string registerUrl = baseUrl + "register";

    public static string LogingURL
    {
        get
        {
            return logingURL;
        }
    }

    public static string UserDataURL
    {
        get
        {
            return userDataURL;
        }
    }

    public static string HomeworkURL
    {
        get
        {
            return homeworkURL;
        }
    }

    public static string SignURL
    {
        get
        {
            return signURL;
        }
    }

    public static string SignHistoryURL
    {
        get
        {
            return signHistoryURL;
        }
    }

    public static string PracticeMusicURL
    {
        get
        {
            return practiceMusicURL;
        }
    }

    public static string HomeworkUploadURL
    {
        get
        {
            return homeworkUploadURL;
        }
    }

    public static string CheckVesionUrl
    {
        get
        {
            return checkVesionUrl;
        }
    }

    public static string LKConfigUrl
    {
        get
        {
            return lkConfigUrl;
        }
    }

    public static string CourseUpdateUrl
    {
        get
        {
            return courseUpdateUrl;
        }
    }

    public static string VerifyUrl
    {
        get
        {
            return verifyUrl;
        }
    }

    public static string AutoLoginUrl
    {
        get
        {
            return autoLoginUrl;
        }
    }

    public static string OnlineUrl
    {
        get
        {
            return onlineUrl;
        }
    }

    public static string RegisterUrl
    {
        get
        {
            return registerUrl;
        }
    }
}
