using System.Collections;
using UnityEngine;

/// <summary>
/// While the user is online, asks the server every few seconds whether this device's sign is still
/// the latest one; OnlineCheckRequest signs the device out when it is not.
/// </summary>
public class OnlineCheck : UnitySingleton<OnlineCheck>
{
    private bool started = false;

    public void Init()
    {
        if (started)
        {
            return;
        }
        started = true;
        StartCoroutine(CheckLoop());
    }

    IEnumerator CheckLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(5f);
            if (GlobalDataHandle.Online)
            {
                string phone = GlobalDataHandle.getUserPreferenceUtil.GetUserInfo().username;
                UnitySingleton<OnlineCheckRequest>.Instance.Request(phone, GlobalDataHandle.Sign);
            }
        }
    }
}
