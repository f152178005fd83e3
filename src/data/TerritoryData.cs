using System.Text.Json.Nodes;
using main;

namespace data
{
	public class TerritoryData
	{
		/// <summary>2 = the village's own land.</summary>
		public int state_;

		public TerritoryData(JsonObject o)
		{
			state_ = AppData.GetInt(o, "state");
		}
	}
}
