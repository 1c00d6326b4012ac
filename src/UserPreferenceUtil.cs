/*
 * Keeps the saved user and the preferred piano connection in PlayerPrefs. SetUserInfo stores the
 * phone under "username" and the token under "password", and GetUserInfo reads them back into a
 * LoginInfo, with empty strings when nothing is saved.
 */
using UnityEngine;

public class LoginInfo
{
    public string username;
    public string password;
}

/// <summary>
/// The saved user (phone and token) and the preferred piano connection, kept in PlayerPrefs.
/// </summary>
public class UserPreferenceUtil
{
    public LoginInfo GetUserInfo()
    {
        LoginInfo info = new LoginInfo();
        info.username = PlayerPrefs.GetString("username", string.Empty);
        info.password = PlayerPrefs.GetString("password", string.Empty);
        return info;
    }

    public void SetUserInfo(string phone, string token)
    {
        PlayerPrefs.SetString("username", phone);
        PlayerPrefs.SetString("password", token);
        PlayerPrefs.Save();
    }

    public string GetPianoConnType()
    {
        return PlayerPrefs.GetString("pianoConnType", string.Empty);
    }

    public void SetPianoConnType(string type)
    {
        // Each setter calls PlayerPrefs.Save right away, so the value is on disk before the method
        // returns.
        PlayerPrefs.SetString("pianoConnType", type);
        PlayerPrefs.Save();
    }
}
