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
		/// <summary>Battle: soldier type, status (1 hp, 3 defence, 4 strength), skill, weapon
		/// type and item (-1 none), formation group (-1 none, 0 rear, 1 scout, 2 front) and
		/// motion set.</summary>
		public int soldier_;
		public int[] status_;
		public int skill_;
		public int arms_;
		public int equip_;
		public int formation_;
		public int motionSet_;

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
			soldier_ = AppData.GetInt(source, "soldier");
			status_ = AppData.GetInts(source, "status");
			skill_ = source["skill"] == null ? -1 : AppData.GetInt(source, "skill");
			arms_ = AppData.GetInt(source, "arms");
			equip_ = source["equip"] == null ? -1 : AppData.GetInt(source, "equip");
			formation_ = source["formation"] == null ? -1 : AppData.GetInt(source, "formation");
			motionSet_ = AppData.GetInt(source, "motionSet");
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
