using System.Text.Json.Nodes;
using main;

namespace data
{
	/// <summary>A character: its data and its state in the current game.</summary>
	public class Character
	{
		public int id_;
		public string name_;
		public int type_;
		public int flag_;
		public int ratioValue_;
		public int talk_;
		public int body_;
		public int state_;

		public Character(int id)
		{
			id_ = id;
		}

		/// <summary>Takes the character's data from its row of data/game.json.</summary>
		public void Load(JsonObject source)
		{
			name_ = (string)source["name"];
			type_ = AppData.GetInt(source, "type");
			flag_ = AppData.GetInt(source, "flag");
			ratioValue_ = AppData.GetInt(source, "ratio");
			talk_ = AppData.GetInt(source, "talk");
			body_ = AppData.GetInt(source, "body");
		}

		/// <summary>Resets the state a game changes.</summary>
		public void NewGame()
		{
			state_ = 0;
		}

		/// <summary>Flag bits: 2 title walker, 8 pet, 64 leader, 128 formation priority.</summary>
		public bool Check(int flag)
		{
			return (flag_ & flag) != 0;
		}
	}
}
