using java.lang;
using bririlin.unity.util;
using data;
using form;
using main;

namespace battle
{
	/// <summary>A figure on a stage: a character that runs a script of commands. In a battle it
	/// belongs to a form and its attacks hit through the form's Damage, Heal and Death.</summary>
	public class Fighter
	{
		/// <summary>Script commands, int[] {command, ...}.</summary>
		public const int CMD_MOVE = 0;
		public const int CMD_WAIT = 1;
		public const int CMD_STATE = 2;
		public const int CMD_APPEAR = 3;
		public const int CMD_ATTACK = 4;
		public const int CMD_REMOVE = 5;
		/// <summary>States: 0 normal, 2 standby, 3 down.</summary>
		public const int STATE_STANDBY = 2;
		public const int STATE_DOWN = 3;
		/// <summary>Draw kind of the body in paintInfo_.</summary>
		public const int PAINT_BODY = 1;
		public const int PAINT_MAX = 4;
		public const int WALK_FRAMES = 4;
		public const int MIRROR_FRAME_OFFSET = 8;
		public const int ATTACK_RECOVER = 4;
		public const float GRAVITY = 1.5f;
		/// <summary>Character status: 1 hp, 3 defence, 4 strength.</summary>
		public const int STATUS_HP = 1;
		public const int STATUS_DEFENCE = 3;
		public const int STATUS_STRENGTH = 4;

		public int type_;
		public int id_;
		public int soldierType_;
		public ActionForm form_;
		public float x_;
		public float z_;
		public float h_;
		public float vx_;
		public float vh_;
		public int dir_ = 1;
		public int flag_;
		public float speed_ = 2f;
		public float maxSpeed_ = 4f;
		public int state_;
		public bool hidden_;
		public int frame_;
		public int hp_;
		public int xi_;
		public int yi_;
		public int gridXi_;
		public float battleX_;
		public float battleZ_;
		public int actTarget_ = -1;
		public int actType_ = -1;
		public bool counterAttack_;
		public int posture_;
		public int skillCount_;
		public Fighter partner_;
		public bool draw_;
		public int fukidashiNo_ = -1;
		public int fukidashiDelay_;
		public int fukidashiTime_;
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
			soldierType_ = chara_.soldier_;
			hp_ = chara_.status_[STATUS_HP];
		}

		public Character GetCharacter()
		{
			return chara_;
		}

		public int GetStatus(int i)
		{
			return chara_.status_[i];
		}

		public int GetDurability()
		{
			return chara_.status_[STATUS_DEFENCE];
		}

		public SkillData GetSkill()
		{
			return chara_.skill_ == -1 ? null : AppData.GetInstance().skillData_[chara_.skill_];
		}

		public int GetSkillType()
		{
			return chara_.skill_ == -1 ? -1 : GetSkill().type_;
		}

		/// <summary>The active skill fires one time in four.</summary>
		public bool UseActiveSkill()
		{
			return GetSkill() != null && AppData.Random(4) == 0;
		}

		public int GetArmsType()
		{
			return chara_.arms_;
		}

		/// <summary>Slot 0 is the weapon.</summary>
		public ItemData GetEquip(int slot)
		{
			return chara_.equip_ == -1 ? null : AppData.GetInstance().itemData_[chara_.equip_];
		}

		/// <summary>Cavalry rides.</summary>
		public bool CheckRideOn()
		{
			return soldierType_ == 1;
		}

		public int GetRideAltitude()
		{
			return CheckRideOn() ? 10 : 0;
		}

		/// <summary>Height of the road under the fighter.</summary>
		public int GetAltitudeHeight()
		{
			int[] road = form_ == null ? null : form_.GetRoad((int)x_);
			return road == null ? 0 : road[0];
		}

		/// <summary>Index into the motion's attack frames for a posture.</summary>
		public int ConvertPosture(int motion, int posture)
		{
			return AppData.Clamp(posture, 0, AppData.GetInstance().GetMotion(chara_, motion, true).attackFrame_.Length - 1);
		}

		/// <summary>State 2 stands by unseen until an appear command; 3 is knocked down.</summary>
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

		public void AddCommandRemove()
		{
			script_.AddElement(new int[] { CMD_REMOVE });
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

		public void AddCommandAttack(int motion)
		{
			AddCommandAttack(motion, 0);
		}

		/// <summary>An attack with a motion; a negative start frame waits before the swing.</summary>
		public void AddCommandAttack(int motion, int frame)
		{
			script_.AddElement(new int[] { CMD_ATTACK, motion, frame });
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
		/// Move when the fighter arrives; an attack lands on its motion's attack frame.</summary>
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
				if (cmd[0] == CMD_ATTACK)
				{
					int attackFrame = AppData.GetInstance().GetMotion(chara_, cmd[1], true).attackFrame_[ConvertPosture(cmd[1], posture_)];
					if (++cmd[2] == attackFrame)
					{
						Strike();
					}
					if (cmd[2] < attackFrame + ATTACK_RECOVER)
					{
						return true;
					}
				}
				wait_ = 0;
				script_.RemoveElementAt(0);
				if (cmd[0] == CMD_STATE)
				{
					ChangeState(cmd[1]);
				}
				else if (cmd[0] == CMD_APPEAR)
				{
					hidden_ = false;
				}
				else if (cmd[0] == CMD_REMOVE)
				{
					form_.RemoveFighter(this);
				}
			}
			return false;
		}

		/// <summary>The attack lands on the target: archers shoot, healers may heal the most
		/// wounded of their side, the others hit.</summary>
		private void Strike()
		{
			Fighter target = form_.GetFighter(actTarget_);
			Fighter wounded = GetSkillType() == 1 ? form_.GetWounded(this) : null;
			if (wounded != null && UseActiveSkill())
			{
				// The most wounded of the side gets back at most what it lost.
				int heal = System.Math.Min(GetStatus(STATUS_STRENGTH) * 2, wounded.GetStatus(STATUS_HP) - wounded.hp_);
				wounded.hp_ += heal;
				form_.Heal(wounded, heal);
				form_.AddEffectHeal(wounded.id_);
				form_.AddEffectHealPoint((int)wounded.x_, (int)(-wounded.z_ - wounded.h_), (int)(-wounded.z_ + 1) * 100, heal);
			}
			if (target == null || target.hp_ <= 0)
			{
				return;
			}
			bool critical = AppData.Random(10) == 0;
			// A third of the strength, 80 to 120 percent of it.
			int offense = GetStatus(STATUS_STRENGTH) * (80 + AppData.Random(41)) / 300 * (critical ? 2 : 1);
			if (soldierType_ == 2)
			{
				form_.ShotFlight(this, 0, x_, z_, h_ + 20, dir_, target, offense, critical);
				return;
			}
			Hit(target, offense, critical);
		}

		/// <summary>Damage to a target: at most its hp; a target left without hp falls.</summary>
		public void Hit(Fighter target, int offense, bool critical)
		{
			int damage = System.Math.Min(offense, target.hp_);
			target.hp_ -= damage;
			form_.Damage(target, damage);
			form_.AddEffectDamagePoint((int)target.x_, (int)(-target.z_ - target.h_), (int)(-target.z_ + 1) * 100, damage, critical);
			form_.AddEffectDamage((int)target.x_, (int)(-target.z_ - target.h_ - 20), (int)(-target.z_ + 1) * 100, 1);
			if (target.hp_ <= 0)
			{
				form_.Death(target);
			}
		}

		/// <summary>Steps a move command towards its target, or a knocked-down fighter's fall.</summary>
		public void Move()
		{
			if (state_ == STATE_DOWN)
			{
				if (h_ > 0 || vh_ > 0)
				{
					x_ += vx_;
					h_ = System.Math.Max(h_ + vh_, 0);
					vh_ -= GRAVITY;
				}
				return;
			}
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
			paintY_ = sy - (int)(z_ + h_) - GetAltitudeHeight() - GetRideAltitude();
			paintNum_ = 0;
			if (hidden_)
			{
				return;
			}
			int[] p = paintInfo_[paintNum_++];
			p[0] = PAINT_BODY;
			p[1] = -1;
			p[2] = (int)(-z_ + 1) * 100;
			p[3] = chara_.body_;
			p[4] = GetCommandFrame();
			p[5] = paintX_;
			p[6] = paintY_;
			p[8] = -1;
		}

		/// <summary>Body frame: down, a swing, the walk cycle while moving, mirrored by direction.</summary>
		private int GetCommandFrame()
		{
			int[] cmd = GetFirstScript();
			int frame = state_ == STATE_DOWN ? WALK_FRAMES + 1
				: cmd == null ? 0
				: cmd[0] == CMD_ATTACK ? WALK_FRAMES
				: cmd[0] == CMD_MOVE ? frame_ / 4 % WALK_FRAMES : 0;
			return dir_ == 1 ? frame : MIRROR_FRAME_OFFSET + frame;
		}

		public void Dispose()
		{
			script_.RemoveAllElements();
			chara_ = null;
			form_ = null;
		}
	}
}
