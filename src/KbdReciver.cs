/// <summary>
/// Joins the keyboard by the preferred connection type.
/// </summary>
public class KbdReciver
{
    private static KbdReciver instance;

    public static KbdReciver Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new KbdReciver();
            }
            return instance;
        }
    }

    public void connect(string type)
    {
        if (type == "usb")
        {
            CommonInformation.Instance.UsbJoin();
        }
    }
}
