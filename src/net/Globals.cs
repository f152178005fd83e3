/// <summary>Objects the login client and the SDK bridges share.</summary>
public class Globals : Singleton<Globals>
{
	public CYReceiver MCYReceiver = new CYReceiver();
}
