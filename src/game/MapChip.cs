using data;
using main;

namespace game
{
	/// <summary>One cell of the village map: its ground and the building standing on it.</summary>
	public class MapChip
	{
		public const int SIZE = 20;
		public int xi_;
		public int yi_;
		public int drawX_;
		public int drawY_;
		/// <summary>Ground model id, -1 none.</summary>
		public int groundModel_ = -1;
		/// <summary>Territory index, -1 none.</summary>
		public int territory_ = -1;
		public Building building_;
		private ChipModel model_;

		public MapChip(int xi, int yi, int modelId)
		{
			xi_ = xi;
			yi_ = yi;
			drawX_ = xi * SIZE;
			drawY_ = yi * SIZE;
			groundModel_ = modelId;
			UpdateGround();
		}

		/// <summary>The model of the finished building on the chip, or null; the ground is
		/// groundModel_.</summary>
		public ChipModel GetModel()
		{
			return model_;
		}

		public Building GetBuilding()
		{
			return building_;
		}

		public bool IsConstructing()
		{
			return building_ != null && building_.IsConstructing();
		}

		/// <summary>Open space: no building stands here.</summary>
		public bool CheckSpace()
		{
			return building_ == null;
		}

		public int GetAltitudeHeight()
		{
			return groundModel_ == -1 ? 0 : AppData.GetInstance().chipModels_[groundModel_].height_;
		}

		public TerritoryData GetTerritoryData()
		{
			return territory_ == -1 ? null : AppData.GetInstance().territoryData_[territory_];
		}

		public void BuildEnd(bool skip)
		{
			UpdateGround();
		}

		public void DestructEnd()
		{
			building_ = null;
			UpdateGround();
		}

		public void UpdateGround()
		{
			if (building_ != null && !building_.IsConstructing())
			{
				model_ = building_.model_;
			}
			else
			{
				model_ = null;
			}
		}
	}
}
