using System.Text.Json.Nodes;
using main;

namespace data
{
	public class MotionData
	{
		/// <summary>Frame the attack lands, for each posture.</summary>
		public int[] attackFrame_;

		public MotionData(JsonObject o)
		{
			attackFrame_ = AppData.GetInts(o, "attackFrame");
		}
	}
}
