using System.Text.Json.Nodes;
using main;

namespace data
{
	public class ItemData
	{
		public int id_;
		public int price_;
		public int productTime_;
		/// <summary>3 = on sale.</summary>
		public int state_;
		/// <summary>A weapon's swings per attack and weights of motions 21, 22, 23.</summary>
		public int attackCount_;
		public int[] strikeMotionRatio_;

		public ItemData(JsonObject o)
		{
			id_ = AppData.GetInt(o, "id");
			price_ = AppData.GetInt(o, "price");
			productTime_ = AppData.GetInt(o, "time");
			state_ = AppData.GetInt(o, "state");
			attackCount_ = AppData.GetInt(o, "attack");
			strikeMotionRatio_ = AppData.GetInts(o, "ratio");
		}
	}
}
