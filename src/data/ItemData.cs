using System.Text.Json.Nodes;
using main;

namespace data
{
	public class ItemData
	{
		public int id_;
		public string name_;
		public int price_;
		public int productTime_;
		/// <summary>3 = on sale.</summary>
		public int state_;

		public ItemData(JsonObject o)
		{
			id_ = AppData.GetInt(o, "id");
			name_ = (string)o["name"];
			price_ = AppData.GetInt(o, "price");
			productTime_ = AppData.GetInt(o, "time");
			state_ = AppData.GetInt(o, "state");
		}
	}
}
