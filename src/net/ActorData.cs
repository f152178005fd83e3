/// <summary>The signed-in player as the login server reports it.</summary>
public class ActorData
{
	public long PlayerID;
	public int PresentPlayerIcon;
	public int PresentPlayerLv;
	public string PresentPlayerName;
	/// <summary>The session key as lowercase hex, shown to the game server.</summary>
	public string SessionKey;
}
