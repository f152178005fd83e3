using System.Collections.Generic;
using System.Text.Json.Nodes;
using java.lang;
using java.util;
using bririlin.unity.util;
using data;
using main;

namespace game
{
	/// <summary>The village map: its chips, its buildings and the lists that keep them.</summary>
	public class GameMap
	{
		public const int CONSTRUCT_TIME = 90;

		public MapChip[][] mapchips_;
		public Vector buildings_ = new Vector();
		/// <summary>Buildings whose Update must run.</summary>
		public FastVector updateBuildings_ = new FastVector();
		/// <summary>Buildings whose neighbourhood influence must be recomputed.</summary>
		public FastVector invalidBuildings_ = new FastVector();
		/// <summary>Buildings by model id and by model type.</summary>
		public FastVector[] modelTable_;
		public FastVector[] modelTypeTable_;
		public bool loading_;
		/// <summary>True while the village is shown: changes redraw it.</summary>
		public bool update_;
		private readonly AppData apdat_ = AppData.GetInstance();

		/// <summary>A map from data: one row a string, one digit a chip (ground model, and
		/// territory or '-' for none).</summary>
		public GameMap(JsonObject data)
		{
			JsonArray ground = (JsonArray)data["ground"];
			JsonArray territory = (JsonArray)data["territory"];
			mapchips_ = new MapChip[ground.Count][];
			for (int y = 0; y < mapchips_.Length; y++)
			{
				string row = (string)ground[y];
				string terr = (string)territory[y];
				mapchips_[y] = new MapChip[row.Length];
				for (int x = 0; x < row.Length; x++)
				{
					mapchips_[y][x] = new MapChip(x, y, row[x] - '0');
					mapchips_[y][x].territory_ = terr[x] == '-' ? -1 : terr[x] - '0';
				}
			}
			modelTable_ = new FastVector[apdat_.chipModels_.Length];
			modelTypeTable_ = new FastVector[10];
			for (int i = 0; i < modelTable_.Length; i++)
			{
				modelTable_[i] = new FastVector();
			}
			for (int i = 0; i < modelTypeTable_.Length; i++)
			{
				modelTypeTable_[i] = new FastVector();
			}
		}

		public bool CheckLot(int x, int y)
		{
			return 0 <= y && y < mapchips_.Length && 0 <= x && x < mapchips_[y].Length;
		}

		/// <summary>True when a model fits with its bottom-right chip at (x, y) on open space.</summary>
		public bool CheckBuildSpace(ChipModel model, int x, int y)
		{
			for (int i = 0; i < model.GetHeightNum(0); i++)
			{
				for (int j = 0; j < model.GetWidthNum(0); j++)
				{
					if (!CheckLot(x - j, y - i) || !mapchips_[y - i][x - j].CheckSpace())
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>Builds a model with its bottom-right chip at (x, y): a plain chip model makes
		/// the chip, a building model starts construction (finished at once with finish).</summary>
		public void Build(int modelId, int x, int y, bool finish)
		{
			ChipModel model = apdat_.chipModels_[modelId];
			if (model.type_ == -1)
			{
				mapchips_[y][x] = new MapChip(x, y, modelId);
				return;
			}
			Building building = new Building(x, y);
			int w = model.GetWidthNum(0);
			int h = model.GetHeightNum(0);
			building.mapchips_ = JTool.MakeArray<MapChip[][]>(h, w);
			for (int i = 0; i < h; i++)
			{
				for (int j = 0; j < w; j++)
				{
					building.mapchips_[i][j] = mapchips_[y - (h - 1) + i][x - (w - 1) + j];
					building.mapchips_[i][j].building_ = building;
				}
			}
			building.SetModelId(modelId, 0);
			AddBuilding(building);
			building.buildWait_ = building.buildMaxWait_ = CONSTRUCT_TIME;
			if (finish)
			{
				building.BuildEnd(true);
			}
			UpdateBuildingList(building);
		}

		public void AddBuilding(Building building)
		{
			buildings_.AddElement(building);
			modelTable_[building.model_.id_].AddElement(building);
			if (building.model_.type_ != -1)
			{
				modelTypeTable_[building.model_.type_].AddElement(building);
			}
		}

		/// <summary>Keeps the building in the update list exactly while it needs Update.</summary>
		public void UpdateBuildingList(Building building)
		{
			bool listed = updateBuildings_.IndexOf(building) != -1;
			if (building.IsUpdatePossible() && !listed)
			{
				updateBuildings_.AddElement(building);
			}
			else if (!building.IsUpdatePossible() && listed)
			{
				updateBuildings_.RemoveElement(building);
			}
		}

		/// <summary>The map changed: caches go, and every building is queued once (through its
		/// invalidAroundInfluence_ flag) to recompute the influence of its neighbours.</summary>
		public void ChangeMapChip()
		{
			ClearCache();
			for (int i = 0; i < buildings_.Size(); i++)
			{
				Building building = (Building)buildings_.ElementAt(i);
				if (!building.invalidAroundInfluence_)
				{
					invalidBuildings_.AddElement(building);
				}
				building.invalidAroundInfluence_ = true;
			}
			apdat_.frmGame_.ResetOffscreen();
		}

		/// <summary>Drops the buildings' cached neighbour lists.</summary>
		public void ClearCache()
		{
			for (int i = 0; i < buildings_.Size(); i++)
			{
				((Building)buildings_.ElementAt(i)).ClearAroundBuildingsCache();
			}
		}

		/// <summary>Route costs from (x, y) over open chips, 10 a step, up to depth steps; null
		/// where no route reaches.</summary>
		public RouteNode[][] GetRouteMapDFS(int x, int y, int depth, object arg)
		{
			RouteNode[][] route = JTool.MakeArray<RouteNode[][]>(mapchips_.Length, mapchips_[0].Length);
			Queue<int[]> open = new Queue<int[]>();
			route[y][x] = new RouteNode(0);
			open.Enqueue(new int[] { x, y });
			int[] dx = { 1, -1, 0, 0 };
			int[] dy = { 0, 0, 1, -1 };
			while (open.Count > 0)
			{
				int[] p = open.Dequeue();
				int cost = route[p[1]][p[0]].cost_ + 10;
				if (cost > depth * 10)
				{
					continue;
				}
				for (int d = 0; d < 4; d++)
				{
					int nx = p[0] + dx[d];
					int ny = p[1] + dy[d];
					if (CheckLot(nx, ny) && route[ny][nx] == null && mapchips_[ny][nx].CheckSpace())
					{
						route[ny][nx] = new RouteNode(cost);
						open.Enqueue(new int[] { nx, ny });
					}
				}
			}
			return route;
		}
	}
}
