namespace game
{
	/// <summary>A cell reached by a route search; cost_ is 10 a step.</summary>
	public class RouteNode
	{
		public int cost_;

		public RouteNode(int cost)
		{
			cost_ = cost;
		}
	}
}
