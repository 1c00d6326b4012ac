/// <summary>
/// Plain record of one mapped key: its id, two flags and three float times.
/// </summary>
public class KeyboardMapItem
{
	public int keyID;
	public bool isTrigger;
	public bool status;
	public float pressedTime;
	public float upTime;
	public float downTime;
}
