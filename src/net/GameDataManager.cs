/// <summary>The game's online data.</summary>
public class GameDataManager
{
	public ActorData MActorData = new ActorData();
}
