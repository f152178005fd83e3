using System.Text.Json.Nodes;
using main;

namespace data
{
	/// <summary>A scenery object of a battle stage.</summary>
	public class StageObjectData
	{
		/// <summary>0 ground layer, 1 sets the sun's depth.</summary>
		public int type_;
		public int scroll_;
		/// <summary>Day image, overlay (-1 none), night image (-1 none).</summary>
		public int[] image_;
		public int[] coord_;
		public int[] brect_;

		public StageObjectData(JsonObject o)
		{
			type_ = AppData.GetInt(o, "type");
			scroll_ = AppData.GetInt(o, "scroll");
			image_ = AppData.GetInts(o, "image");
			coord_ = AppData.GetInts(o, "coord");
			brect_ = AppData.GetInts(o, "brect");
		}
	}
}
