using System.Text.Json.Nodes;
using bririlin.unity.graph;
using main;

namespace data
{
	/// <summary>A map chip model: ground, road or a building's static data.</summary>
	public class ChipModel
	{
		public int id_;
		public string name_;
		/// <summary>-1 a plain chip; 3 shop, 6 selectable product, 7 no influence, 8 shrine,
		/// 9 woodcutter, 2 and 5 stock totals.</summary>
		public int type_;
		public int flag_;
		public int width_;
		public int heightNum_;
		public int height_;
		public int capacity_;
		public int upkeep_;
		public int removal_;
		public int seb_;
		public int direct_;
		/// <summary>Id of the model turned one step.</summary>
		public int rotate_;
		public int[] spec_;
		public int[] productItems_;
		public int[] saleItems_;
		/// <summary>Pairs of model id and the influence this model has on it.</summary>
		public int[] aroundEffects_;
		public int buildCount_;

		public ChipModel(JsonObject o)
		{
			id_ = AppData.GetInt(o, "id");
			name_ = (string)o["name"];
			type_ = o["type"] == null ? -1 : AppData.GetInt(o, "type");
			flag_ = AppData.GetInt(o, "flag");
			width_ = AppData.ClampMin(AppData.GetInt(o, "w"), 1);
			heightNum_ = AppData.ClampMin(AppData.GetInt(o, "h"), 1);
			height_ = AppData.GetInt(o, "height");
			capacity_ = AppData.GetInt(o, "capacity");
			upkeep_ = AppData.GetInt(o, "upkeep");
			removal_ = o["removal"] == null ? -1 : AppData.GetInt(o, "removal");
			seb_ = AppData.GetInt(o, "seb");
			direct_ = AppData.GetInt(o, "dir");
			rotate_ = o["rotate"] == null ? id_ : AppData.GetInt(o, "rotate");
			spec_ = o["spec"] == null ? new int[] { -1, 0 } : AppData.GetInts(o, "spec");
			productItems_ = AppData.GetInts(o, "product");
			saleItems_ = AppData.GetInts(o, "sale");
			aroundEffects_ = AppData.GetInts(o, "effects");
		}

		public bool Check(int flag)
		{
			return (flag_ & flag) != 0;
		}

		/// <summary>Models with a removal cost can be torn down.</summary>
		public bool CheckDestruction()
		{
			return removal_ >= 0;
		}

		public int GetAroundEffect(int modelId)
		{
			for (int i = 0; i < aroundEffects_.Length; i += 2)
			{
				if (aroundEffects_[i] == modelId)
				{
					return aroundEffects_[i + 1];
				}
			}
			return 0;
		}

		/// <summary>Footprint in chips; the same for every frame of the models here.</summary>
		public int GetWidthNum(int frame)
		{
			return width_;
		}

		public int GetHeightNum(int frame)
		{
			return heightNum_;
		}

		public int GetRotateDirect(int frame)
		{
			return direct_;
		}

		public int GetSpec(int i)
		{
			return spec_[i];
		}

		public Seb GetSeb()
		{
			return AppData.GetInstance().resChip_[seb_ / 1000].seb[seb_ % 1000];
		}
	}
}
