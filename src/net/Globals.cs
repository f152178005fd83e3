/// <summary>Objects the login client and the SDK bridges share.</summary>
public class Globals : Singleton<Globals>
{
	public CYReceiver MCYReceiver = new CYReceiver();
	public GSNetManager MGSNetManager;
	public GameDataManager MGameDataManager = new GameDataManager();
	/// <summary>Set when the connection is lost for good; the game should restart.</summary>
	public bool Is_NextFlagRestart;
}
