using java.lang;
using bririlin.unity.util;
using data;
using main;

namespace battle
{
	/// <summary>A figure on a stage: a character that runs a script of commands.</summary>
	public class Fighter
	{
		/// <summary>Script commands, int[] {command, ...}.</summary>
		public const int CMD_MOVE = 0;
		public const int CMD_WAIT = 1;
		public const int CMD_STATE = 2;
		public const int CMD_APPEAR = 3;
		/// <summary>States.</summary>
		public const int STATE_NORMAL = 0;
		public const int STATE_STANDBY = 2;
		/// <summary>Draw kind of the body in paintInfo_.</summary>
		public const int PAINT_BODY = 1;
		public const int PAINT_MAX = 4;
		public const int WALK_FRAMES = 4;

		public int type_;
		public float x_;
		public float z_;
		public float h_;
		public int dir_ = 1;
		public int flag_;
		public float speed_ = 2f;
		public float maxSpeed_ = 4f;
		public int state_;
		public bool hidden_;
		public int frame_;
		public FastVector script_ = new FastVector();
		public int paintNum_;
		public int[][] paintInfo_ = JTool.MakeArray<int[][]>(PAINT_MAX, 9);
		public int paintX_;
		public int paintY_;
		private Character chara_;
		private int wait_;

		public Fighter(int type, int charaIndex)
		{
			type_ = type;
			chara_ = AppData.GetInstance().characters_[charaIndex];
		}

		public Character GetCharacter()
		{
			return chara_;
		}

		/// <summary>State 2 stands by unseen until an appear command.</summary>
		public void ChangeState(int state)
		{
			state_ = state;
			frame_ = 0;
			if (state == STATE_STANDBY)
			{
				hidden_ = true;
			}
		}

		public void AddCommandWait(int wait)
		{
			script_.AddElement(new int[] { CMD_WAIT, wait });
		}

		public void AddCommandState(int state)
		{
			script_.AddElement(new int[] { CMD_STATE, state });
		}

		public void AddCommandAppear()
		{
			script_.AddElement(new int[] { CMD_APPEAR });
		}

		/// <summary>Walks to (x, z) at the fighter's own speed.</summary>
		public void AddCommandMove(int x, int z)
		{
			AddCommandMove(x, z, 0, 0, 0);
		}

		public void AddCommandMove(int x, int z, int speed)
		{
			AddCommandMove(x, z, speed, 0, 0);
		}

		/// <summary>A move entry {0, x, z, speed*100, d, e*100}; speed 0 is the fighter's speed_.</summary>
		public void AddCommandMove(int x, int z, int speed, int d, int e)
		{
			script_.AddElement(new int[] { CMD_MOVE, x, z, speed * 100, d, e * 100 });
		}

		public int[] GetFirstScript()
		{
			return script_.elementCount > 0 ? (int[])script_.elementData[0] : null;
		}

		public void ClearScript()
		{
			script_.RemoveAllElements();
			wait_ = 0;
		}

		/// <summary>Runs the script: commands up to the first that takes frames. A move ends in
		/// Move when the fighter arrives.</summary>
		public bool Update()
		{
			frame_++;
			while (script_.elementCount > 0)
			{
				int[] cmd = (int[])script_.elementData[0];
				if (cmd[0] == CMD_MOVE)
				{
					return true;
				}
				if (cmd[0] == CMD_WAIT && ++wait_ < cmd[1])
				{
					return true;
				}
				wait_ = 0;
				if (cmd[0] == CMD_STATE)
				{
					ChangeState(cmd[1]);
				}
				else if (cmd[0] == CMD_APPEAR)
				{
					hidden_ = false;
				}
				script_.RemoveElementAt(0);
			}
			return false;
		}

		/// <summary>Steps a move command towards its target.</summary>
		public void Move()
		{
			int[] cmd = GetFirstScript();
			if (cmd == null || cmd[0] != CMD_MOVE)
			{
				return;
			}
			float speed = System.Math.Min(cmd[3] > 0 ? cmd[3] / 100f : speed_, maxSpeed_);
			float dx = cmd[1] - x_;
			float dz = cmd[2] - z_;
			float len = (float)System.Math.Sqrt(dx * dx + dz * dz);
			if (dx != 0)
			{
				dir_ = dx > 0 ? 1 : 3;
			}
			if (len <= speed)
			{
				x_ = cmd[1];
				z_ = cmd[2];
				script_.RemoveElementAt(0);
				return;
			}
			x_ += dx * speed / len;
			z_ += dz * speed / len;
		}

		/// <summary>Paint rows for a screen offset: the body at its feet, nothing while hidden.</summary>
		public void UpdatePaintInfo(int sx, int sy)
		{
			paintX_ = (int)x_ + sx;
			paintY_ = (int)(z_ - h_) + sy;
			paintNum_ = 0;
			if (hidden_)
			{
				return;
			}
			int[] p = paintInfo_[paintNum_++];
			p[0] = PAINT_BODY;
			p[1] = -1;
			p[2] = (int)z_;
			p[3] = chara_.body_;
			p[4] = GetCommandFrame();
			p[5] = paintX_;
			p[6] = paintY_;
			p[8] = -1;
		}

		/// <summary>Body frame: the walk cycle while moving, mirrored by direction.</summary>
		private int GetCommandFrame()
		{
			int[] cmd = GetFirstScript();
			int frame = cmd != null && cmd[0] == CMD_MOVE ? frame_ / 4 % WALK_FRAMES : 0;
			return dir_ == 1 ? frame : WALK_FRAMES + frame;
		}

		public void Dispose()
		{
			script_.RemoveAllElements();
			chara_ = null;
		}
	}
}
