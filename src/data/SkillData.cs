using System.Text.Json.Nodes;
using main;

namespace data
{
	public class SkillData
	{
		public int id_;
		public string name_;
		public string explain_;
		public int icon_;
		/// <summary>1 heals, 2 picks the attack motion, 3 doubles the swings; tactics other types.</summary>
		public int type_;
		public int motion_;
		public int flag_;

		public SkillData(int id, JsonObject o)
		{
			id_ = id;
			name_ = (string)o["name"];
			explain_ = (string)o["explain"];
			icon_ = AppData.GetInt(o, "icon");
			type_ = AppData.GetInt(o, "type");
			motion_ = AppData.GetInt(o, "motion");
			flag_ = AppData.GetInt(o, "flag");
		}

		/// <summary>Flag bits: 2 a tactic.</summary>
		public bool Check(int flag)
		{
			return (flag_ & flag) != 0;
		}
	}
}
