/*
 * Reads a projectile model from its JSON row: kind, left- and right-facing sheets, speed and
 * image. The speed is read as an int and stored as a float.
 */
using System.Text.Json.Nodes;
using main;

namespace data
{
	/// <summary>A projectile model.</summary>
	public class FlightData
	{
		public int type_;
		public int sebL_;
		public int sebR_;
		public float speed_;
		public int image_;

		public FlightData(JsonObject o)
		{
			type_ = AppData.GetInt(o, "type");
			sebL_ = AppData.GetInt(o, "sebL");
			sebR_ = AppData.GetInt(o, "sebR");
			speed_ = AppData.GetInt(o, "speed");
			image_ = AppData.GetInt(o, "image");
		}
	}
}
