/*
 * Runs a side-scrolling battle between the player's side (lord 0) and the stage's enemies (lord
 * 1). Init builds the fighters and per-side, per-soldier-type hp and power pools, a scenery column
 * index and a line-by-column grid, then sets up the formation and queues an opening script. Each
 * Update moves the camera and drains the form's command queue in Script. Unless the corps info
 * window holds the battle, it then rebuilds warGrid_ for GetFrontFighter and runs War. War plays
 * out turns in which each side's group acts in turn, and UpdateWorld advances all fighters and
 * effects. Damage and Heal turn hp changes into power, and power decides the winner; Draw shows
 * the scene, the power bar, the clock and the result.
 */
using System;
using java.lang;
using bririlin.unity.surface;
using bririlin.unity.ui;
using bririlin.unity.util;
using data;
using battle;
using bririlin.unity.graph;
using main;
namespace form {
public partial class ActionForm : MyFormBase
{

	/// <summary>
	/// Limits a line index to the rows of warGrid_; with 5 lines, 7 becomes 4 and -1 becomes 0.
	/// UpdateGrid uses it so that a fighter's yi_ can never fall outside the grid.
	/// </summary>
	internal int GetGridZ(int z)
	{
        return AppData.Clamp(z, 0, this.warGrid_.Length - 1);
	}

	/// <summary>
	/// Subtracts hp from the shared pool of the fighter's side and soldier type, then derives that
	/// pool's power again from the hp that remains. Power is what War and the final count compare,
	/// so this is the path by which hits decide the battle.
	/// </summary>
	public void Damage(Fighter fighter, int value)
	{
		if (!CheckWarMode())
		{
			return;
		}
		
		// A fighter of type_ 0 counts for lord 0 and a fighter of any other type for lord 1.
		int lord;
		if (fighter.type_ == 0) {
			lord = 0;
		} else {
			lord = 1;
		}
		int soldierType = fighter.soldierType_;
		LordData lordData = this.warLords_ [lord];
		// The pool never drops below zero, so a hit larger than the remaining hp empties it
		// exactly.
		this.soldierHp_ [lord] [soldierType] = AppData.ClampMin (this.soldierHp_ [lord] [soldierType] - value, 0);
		// Power is the maximum scaled by the hp that remains; with a maximum of 10, a begin hp of
		// 100 and 35 hp left, power is 10*35/100 = 3. The begin hp of this type must be nonzero.
		int soldierPower = this.soldierPowerMax_ [lord] [soldierType] * this.soldierHp_ [lord] [soldierType] / this.soldierHpBegin_ [lord] [soldierType];
		// A pool with any hp left keeps at least 1 power, so 5 of 100 hp (which divides down to 0)
		// still counts as 1. A side's sum reaches 0 only when every pool is empty.
		if (this.soldierHp_ [lord] [soldierType] > 0) {
			soldierPower = AppData.ClampMin (soldierPower, 1);
		}
		// This is power lost, not hp lost; it feeds the per-type damage total, and only a real
		// loss starts the 2-frame flash.
		int damage = this.soldierPower_ [lord] [soldierType] - soldierPower;
		this.soldierDamage_ [lord] [soldierType] += damage;
		this.soldierPower_ [lord] [soldierType] = soldierPower;
		if (damage > 0) {
			this.soldierDamageFrame_ [lord] [soldierType] = 2;
		}
		// The side's damage total keeps the raw hp value, and any positive hit sets that side's
		// flash frame.
		this.warDamage_ [lord] += value;
		if (value > 0) {
			this.warDamageFrame_ [lord] = 1;
		}
		
		// Every call that passes the war-mode check counts here, including hits of zero value.
		this.warAttackCount_ ++;
		
		// When event 184 has not yet run, the enemy's total power has just reached 0 and no
		// countdown is running, a 15-frame countdown starts. Update then queues event 184 when the
		// countdown ends.
		if (!this.apdat_.CheckAlreadyEvent (184) && lord == 1 && this.damageExplainFrame_ == 0 && AppData.Sum (this.soldierPower_ [1]) <= 0) {
			this.damageExplainFrame_ = 15;
		}
	}

	/// <summary>
	/// Adds hp to the side's pool for the soldier type, capped at the begin hp. It then derives
	/// power with the same formula as Damage, e.g. begin 100, 95 hp plus 20 gives 100 and full
	/// power. No damage counters or flash frames change.
	/// </summary>
	public void Heal(Fighter fighter, int value)
	{
		if (!CheckWarMode())
		{
			return;
		}
		int lord;
		if (fighter.type_ == 0) {
			lord = 0;
		} else {
			lord = 1;
		}
		int soldierType = fighter.soldierType_;
		this.soldierHp_ [lord] [soldierType] = AppData.ClampMax (this.soldierHp_ [lord] [soldierType] + value, this.soldierHpBegin_ [lord] [soldierType]);
		int soldierPower = this.soldierPowerMax_ [lord] [soldierType] * this.soldierHp_ [lord] [soldierType] / this.soldierHpBegin_ [lord] [soldierType];
		if (this.soldierHp_ [lord] [soldierType] > 0) {
			soldierPower = AppData.ClampMin (soldierPower, 1);
		}
		this.soldierPower_ [lord] [soldierType] = soldierPower;
	}

	/// <summary>
	/// Takes a fighter out of the battle. Its partner first leaves with it; the fighter is then
	/// knocked down with a push away from its facing and kept in pop_ so that it still falls on
	/// screen. The same fighter is returned.
	/// </summary>
	public Fighter Death(Fighter fighter)
	{
		apdat_.PlaySe(11);

		if (fighter.partner_ != null)
		{
			Fighter partner = fighter.partner_;
			// A riding partner takes over the fallen fighter's position and facing before it
			// leaves.
			if (partner.CheckRideOn())
			{
				partner.dir_ = fighter.dir_;
				partner.x_ = fighter.x_;
				partner.z_ = fighter.z_;
			}

			int[] scrProp = fighter.GetFirstScript();

			if (CheckWarMode())
			{
                if (scrProp != null)
                {
                    // In war mode the partner repeats only a queued move of command type 0 or 20.
                    // It takes elements 1, 2 and 4 as they stand and elements 3 and 5 divided by
                    // 100, then is removed at the end of the move.
                    if (scrProp[0] == 0 || scrProp[0] == 20)
                    {
                        partner.dir_ = fighter.dir_;
                        partner.AddCommandMove(scrProp[1], scrProp[2], scrProp[3] / 100, scrProp[4], scrProp[5] / 100);
                        partner.AddCommandRemove();
                    }
                }
			}
			else
			{
				// Outside war mode the partner walks 30 pixels past the view's edge: a player
				// fighter's partner goes left past camX_, any other goes right past camX_ +
				// VIEW_W. It is then removed.
				if (fighter.type_ == 0) {
					partner.dir_ = 3;
					partner.AddCommandMove(camX_ - 30, (int)partner.z_, 5);
				} else {
					partner.dir_ = 1;
					partner.AddCommandMove(camX_ + VIEW_W + 30, (int)partner.z_, 5);
				}
				partner.AddCommandRemove();
			}
		}
		
		fighter.ClearScript();
		fighter.ChangeState(Fighter.STATE_DOWN);
		// The knockback starts at 5 sideways and 15 upward; a fighter facing 1 (toward larger x,
		// as Act moves it) is pushed toward smaller x, i.e. backwards.
		fighter.vx_ = 5;
		fighter.vh_ = 15;
		if (fighter.dir_ == 1)
		{
			fighter.vx_ *= -1;
		}
		// RemoveFighter comes first and the fighter goes into pop_ afterwards. UpdateWorld updates
		// pop_ along with the live fighters, so the down animation keeps playing.
		RemoveFighter(fighter);
		this.pop_.AddElement(fighter);
		return fighter;
	}

	/// <summary>
	/// Finds the fighter standing in formation rank xi and line yi, as ResetFormation recorded
	/// them. Side 1 searches enemies_ and any other side players_; fighters of type_ 2 are skipped.
	/// Returns the first match, or null.
	/// </summary>
	public Fighter GetFighter(int side, int xi, int yi)
	{
		FastVector data = this.players_;
		if (side == 1)
		{
			data = this.enemies_;
		}
		for (int i = 0; i < data.elementCount; i ++)
		{
			Fighter fighter = (Fighter)data.elementData[i];
			if (fighter.type_ != 2 && fighter.xi_ == xi && fighter.yi_ == yi)
			{
				return fighter;
			}
		}
		return null;
	}

	/// <summary>
	/// date_ counts minutes and Draw shows it as h:mm, so turn 0 starts at 7:20 and turns 1 to 3
	/// jump to 15:30, 18:30 and 21:30. Turns 1 and 2 keep the previous time in showDate_, from
	/// which Update eases the shown sun toward the new time. Turn 3 always eases from 18:30; any
	/// other turn changes nothing.
	/// </summary>
	internal void SetWarTime(int turn)
	{
		if (turn == 0) {
			this.date_ = 440;
			this.startDate_ = this.date_;
		
		} else if (turn == 1) {
			this.showDate_ = this.date_;
			this.date_ = 930;
		} else if (turn == 2) {
			this.showDate_ = this.date_;
            this.date_ = 1110;
		} else if (turn == 3) {
            this.date_ = 1290;
            this.showDate_ = 1110;
		}
	}

	/// <summary>
	/// Refreshes the active tactics of both sides and all four soldier types. For every tactic that
	/// was dropped, it spawns an icon effect at that type's power bar slot. Icons of one type are
	/// staggered 10 frames apart through a negative start frame. They drift up by 12 and sideways
	/// by 3, to the right for the player and to the left for the enemy.
	/// </summary>
	internal void UpdateTactics()
	{
		for (int lord = 0; lord < 2; lord ++)
		{
			for (int soldierType = 0; soldierType < 4; soldierType ++)
			{
				int[] iconIds = UpdateTactics(lord, soldierType);
				if (iconIds == null)
				{
					continue;
				}
				if (this.tacticsIconPosition_ == null)
				{
					continue;
				}
				int xp = 3;
				int yp = -12;
				if (lord == 1)
				{
					xp = -xp;
				}
				for (int i = 0; i < iconIds.Length; i ++)
				{
					AddEffectTactics(this.tacticsIconPosition_[lord][soldierType][0], this.tacticsIconPosition_[lord][soldierType][1],
					                 this.apdat_.skillData_[iconIds[i]].icon_,
					                 -i * 10, xp, yp);
				}
			}
		}
	}

	
	/// <summary>
	/// Rebuilds the active tactics of one side and soldier type and returns the ids that were
	/// active before but are no longer, or null if none dropped. For each skill type the table
	/// keeps the highest id among that type's fighters whose skill passes Check(2). The shared
	/// buffers updateTactics_list and updateTactics_result are overwritten on every call.
	/// </summary>
	internal int[] UpdateTactics(int lord, int soldierType)
	{
		int[] table = this.tacticsTable_ [lord] [soldierType];
		// The table has SKILL_TYPE_NUM slots, so skill.type_ must lie from 0 to 5. Starting every
		// slot at -1 means only real ids replace them, and the list built below never holds -1.
		AppData.ArrayInit (table, - 1);
		int side;
		if (lord == 0) {
			side = 0;
		} else {
			side = 1;
		}
		for (int index = 0; index < this.fighters_[side].elementCount; index ++) {
			Fighter fighter = (Fighter)this.fighters_ [side].elementData [index];
			if (fighter.soldierType_ != soldierType) {
				continue;
			}
			SkillData skill = fighter.GetSkill ();
			if (skill == null || !skill.Check (2)) {
				continue;
			}
			if (table [skill.type_] < skill.id_) {
				table [skill.type_] = skill.id_;
			}
		}
		// The list holds the active ids in skill-type order; e.g. a table {-1, 12, -1, 30, -1, -1}
		// gives {12, 30}.
		int[] list = updateTactics_list;
		int listCount = 0;
		for (int i = 0; i < table.Length; i ++) {
			if (table [i] == - 1) {
				continue;
			}
			list [listCount] = table [i];
			listCount ++;
		}
		FastVector result = updateTactics_result;
		if (result.elementCount > 0) {
			result.RemoveAllElements ();
		}
		// Each previously active id missing from the new list is reported; with a previous list
		// {12, 17} and a new list {12, 30}, the result is {17}.
		for (int i = 0; i < this.tacticsList_[lord][soldierType].Length; i ++) {
			int value = this.tacticsList_ [lord] [soldierType] [i];
			bool ok = false;
			for (int j = 0; j < listCount; j ++) {
				if (list [j] == value) {
					ok = true;
					break;
				}
			}
			if (!ok) {
				result.AddElement (new JInteger (value));
			}
		}

		// 現在実行中のスキルを取得
		int currentId = - 1;
		// The current index is checked against the old list, which may be shorter than the stored
		// index. An out-of-range index yields -1, which matches no id in the list.
		if (0 <= this.tacticsCurrent_ [lord] [soldierType] && this.tacticsCurrent_ [lord] [soldierType] < this.tacticsList_ [lord] [soldierType].Length) {
			currentId = this.tacticsList_ [lord] [soldierType] [this.tacticsCurrent_ [lord] [soldierType]];
		}

		// The array is reallocated only when the count changes; otherwise it is overwritten in
		// place.
		if (this.tacticsList_[lord][soldierType].Length != listCount)
		{
            this.tacticsList_[lord][soldierType] = new int[listCount];
		}
        for (int i = 0; i < listCount; i++) {
            this.tacticsList_[lord][soldierType][i] = list[i];
        }

		int currentIndex = - 1;
		for (int i = 0; i < listCount; i ++) {
			if(list[i] == currentId){
				currentIndex = i;
				break;
			}
		}

		// If the running tactic was dropped, the cycle restarts at index 0 with its frame reset.
		// Otherwise the index follows the same id, e.g. 30 moving from index 2 to index 1.
		if (currentIndex == -1) {
			this.tacticsCurrent_ [lord] [soldierType] = 0;
			this.tacticsFrame_ [lord] [soldierType] = 0;
		} else {
			this.tacticsCurrent_ [lord] [soldierType] = currentIndex;
		}

		if (result.elementCount == 0) {
			return null;
		}
		return this.apdat_.IntegerVectorToIntAry (result);
	}

	/// <summary>
	/// Walks fighters_[2] from the end, so removing an entry during the walk cannot skip one still
	/// to be visited. It removes each entry whose character passes Check(8) and whose partner is
	/// missing or has no hp left.
	/// </summary>
	private void ErasePet()
	{
		for (int index = this.fighters_[2].elementCount - 1; index >= 0; index--)
		{
            Fighter fighter = (Fighter)this.fighters_[2].elementData[index];
			Character character = fighter.GetCharacter();
			if (character.Check(8))
			{
				if (fighter.partner_ == null || fighter.partner_.hp_ <= 0)
				{
					RemoveFighter(fighter);
				}
			}
		}
	}

	/// <summary>
	/// Lays out both sides in ranks. Each side's fighters are grouped by soldier type, cut into
	/// ranks of at most stage_.lines_ by GetFormationRanks, and placed in the type order 0, 2, 1,
	/// 3. The rank index y counts from the front. Each fighter is placed through
	/// GetFormationPosition, 250 pixels to either side of the stage middle, and its action is
	/// reset.
	/// </summary>
	private void ResetFormation()
	{
		for (int lord = 0; lord < 2; lord ++)
		{
			FastVector fs = lord == 0 ? players_ : enemies_;

			FastVector[] typeData = new FastVector[4];
			for (int type = 0; type < typeData.Length; type ++)
			{
				typeData[type] = new FastVector();
			}
			for (int i = 0; i < fs.elementCount; i ++)
			{
				Fighter f = (Fighter)fs . elementData [i];
				typeData [f . soldierType_].AddElement(f);
			}
			FastVector[] typeDatas = new FastVector[typeData.Length];
			for (int type = 0; type < typeData.Length; type ++)
			{
				typeDatas[type] = this.GetFormationRanks(typeData[type]);
			}
			FastVector fighters = new FastVector();
			for (int i = 0; i < typeDatas[0].elementCount; i ++)
			{
				fighters.AddElement(typeDatas[0].elementData[i]);
			}
			for (int i = 0; i < typeDatas[2].elementCount; i ++)
			{
				fighters.AddElement(typeDatas[2].elementData[i]);
			}
			
			for (int i = 0; i < typeDatas[1].elementCount; i ++)
			{
				fighters.AddElement(typeDatas[1].elementData[i]);
			}
			for (int i = 0; i < typeDatas[3].elementCount; i ++)
			{
				fighters.AddElement(typeDatas[3].elementData[i]);
			}

			int shift = 0;
			int startX = stage_.distance_ / 2;
			// A rank never holds more than stage_.lines_ fighters, because GetFormationRanks cuts
			// at that size, so this score buffer is always large enough.
			int[] ftmp = new int[stage_.lines_];
			for (int y = 0; y < fighters.elementCount; y ++)
			{
				FastVector rank = (FastVector)fighters.elementData[y];

				for (int x = 0; x < rank.elementCount; x ++)
				{
					Fighter f = (Fighter)rank.elementData[x];
					Character chara = f.GetCharacter();
					// The score is strength*5 minus durability, plus 10000 for characters that
					// fail Check(128), so those always come first. The bubble sort below orders
					// each rank by score, highest first.
					int tmp = f.GetStatus(Fighter.STATUS_STRENGTH) * 5 - f.GetDurability();
					if (!chara.Check(128))
					{
						tmp += 10000;
					}
					ftmp[x] = tmp;
				}
				for (int i = 0; i < rank.elementCount - 1; i ++)
				{
					for (int j = rank.elementCount - 1; j > i; j --)
					{
						if (ftmp[j - 1] < ftmp[j])
						{
							AppData.ArrayChange(ftmp, j - 1, j);
							AppData.ArrayChange(rank, j - 1, j);
						}
					}
				}

				int[] positions = null;
				if (stage_.lines_ == 5)
				{
					positions = this.POSITIONS[rank.elementCount - 1];
				}
				else
				{
					positions = this.POSITIONS2[rank.elementCount - 1];
				}
				for (int x = 0; x < rank.elementCount; x ++)
				{
					Fighter f = (Fighter)rank.elementData[x];
					int pos = positions[x];
					if (f . type_ == 0) {
						f.dir_ = 1;
					} else {
						f.dir_ = 3;
					}

					int[] xz = GetFormationPosition(y, pos, f.dir_, stage_.lines_);
					int xOffset = xz[0];
					int zOffset = xz[1];
					// Player fighters are centred 250 pixels before the middle and the others 250
					// after it, plus the offset for their rank and line.
					if (lord == 0)
					{
					    f.x_ = startX - 250 + xOffset;
					}
					else
					{
					    f.x_ = startX + 250 + xOffset;
					}
					f . z_ = zOffset;
					f.flag_ |= 2;
					f.xi_ = y;
					f.yi_ = pos;
					// Each earlier rank of soldier type 3 adds 2 pixels. The rank's x is pushed
					// back by that shift, toward smaller x for the player and larger x for the
					// enemy. Type 3 ranks come last, so the shifts run 0, 2, 4 and so on.
					if (f.soldierType_ == 3)
					{// 梁山泊の水軍はオフセットを入れて配置してます
						if (lord == 0)
						{
							f.x_ -= shift;
						}
						else
						{
							f.x_ += shift;
						}
					}
					// battleX_ and battleZ_ keep the formation spot, xi_ and yi_ the rank and line
					// that GetFighter and UpdateGrid read.
					f.battleX_ = f.x_;
					f.battleZ_ = f.z_;
					f.actType_ = -1;
					f.ClearScript();
					f.ChangeState(0);
				}

				if (rank.elementCount > 0 && ((Fighter)rank.elementData[0]).soldierType_ == 3)// 水軍
				{
					shift += 2;
				}
			}
			
		}
	}

	/// <summary>
	/// Orders one soldier type's fighters and cuts them into ranks of stage_.lines_. They are first
	/// sorted by strength*10 minus durability, lowest first. Fighters whose character has
	/// formation_ 0, 1 or 2 are then moved, in that sorted order, to the back, the middle and the
	/// front.
	/// </summary>
	private FastVector GetFormationRanks(FastVector fighters)
	{
		int lines = stage_.lines_;

		int[] rwok = new int[fighters.elementCount];
		for (int index = 0; 
		     index < fighters.elementCount; 
		     index ++)
		{
			Fighter f = (Fighter)fighters.elementData[index];
			int strength = f.GetStatus(Fighter.STATUS_STRENGTH);
			int durability = f.GetDurability();
			int point = strength * 10 - durability;
			rwok[index] = point;
		}
		for (int i = 0; i < rwok.Length - 1; i ++)
		{
			for (int j = rwok.Length - 1; j > i; j --)
			{
				if (rwok[j - 1] > rwok[j])
				{
					AppData.ArrayChange(rwok, j - 1, j);
					AppData.ArrayChange(fighters, j - 1, j);
				}
			}
		}
		FastVector[] typeData = new FastVector[3];
		for (int type = 0; type < typeData.Length; type ++)
		{
			typeData[type] = new FastVector();
		}
		for (int i = 0; i < fighters.elementCount; i ++)
		{
			Fighter f = (Fighter)fighters.elementData[i];
			Character chara = f.GetCharacter();
			
			// formation_ must be -1 or from 0 to 2; -1 leaves the fighter among the rest.
			if (chara.formation_ == - 1) {
				continue;
			}
			
			typeData[chara.formation_].AddElement(f);
			// Stepping i back after the removal keeps the element that slides into this index from
			// being skipped.
			fighters.RemoveElementAt(i);
			i--;
		}
		
		
		int heroEnd = typeData[2].elementCount;
		int otherCount = fighters.elementCount;
		for (int i = 0; i < typeData[2].elementCount; i ++)
		{
			Fighter f = (Fighter)typeData[2].elementData[i];
			fighters.InsertElementAt(f, i);
		}

		// Group 1 goes in after group 2 plus half of the rest, or after the first full rank if
		// that is earlier, capped at the total. E.g. with 5 lines, 2 in group 2 and 4 others,
		// 2+2=4 is below 5, so it is raised to min(5, 6) = 5.
		int scoutEnd = heroEnd + otherCount / 2;
		if (scoutEnd < lines) {
			scoutEnd = AppData.ClampMax(lines, fighters.elementCount);
		}
		for (int i = 0; i < typeData[1].elementCount; i ++)
		{
			Fighter f = (Fighter)typeData[1].elementData[i];
			fighters.InsertElementAt(f, scoutEnd + i);
		}
		for (int i = 0; i < typeData[0].elementCount; i ++)
		{
			Fighter f = (Fighter)typeData[0].elementData[i];
			fighters.AddElement(f);
		}
		
		// The ordered list is cut into ranks of stage_.lines_; a short last rank is kept, so 8
		// fighters in 5 lines give ranks of 5 and 3.
		FastVector result = new FastVector();
		FastVector ftmp = new FastVector();
		for (int index = 0; 
		     index < fighters.elementCount; 
		     index ++)
		{
			Fighter f = (Fighter)fighters.elementData[index];
			ftmp.AddElement(f);
			if (ftmp.elementCount >= lines)
			{
				result.AddElement(ftmp);
				ftmp = new FastVector();
			}
		}
		if (ftmp.elementCount > 0)
		{
			result.AddElement(ftmp);
		}
		return result;
	}

	private Fighter GetFrontFighter(Fighter fighter, int range, int beginGridY, int lastGridY)
	{
		return GetFrontFighter(fighter, range, beginGridY, lastGridY, -1);
	}

	/// <summary>
	/// Finds the nearest other fighter strictly ahead within range, or null. The search covers grid
	/// columns from the fighter's own column to the column range pixels ahead, across lines
	/// beginGridY to lastGridY. A type of -1 accepts any fighter type. Only facings 1 (larger x)
	/// and 3 (smaller x) can find anyone; on a tie in distance the first one found is kept.
	/// </summary>
	private Fighter GetFrontFighter(Fighter fighter, int range, int beginGridY, int lastGridY, int type)
	{
		Fighter nearest = null;
		int beginGridXi = fighter.gridXi_;
		int lastGridXi = fighter.gridXi_;
		if (fighter.dir_ == 1)
		{
			lastGridXi = GetGridX((int)fighter.x_ + range);
		}
		else
		{
			beginGridXi = GetGridX((int)fighter.x_ - range);
		}
		// Starting the best distance at range+1 admits fighters at exactly range pixels but not
		// beyond.
		int ans = range + 1;
		for (int x = beginGridXi; x <= lastGridXi; x ++) {
			for (int y = beginGridY; y <= lastGridY; y ++) {
				// The grid reflects positions as of the last UpdateGrid, which Update runs once
				// per frame before War.
				FastVector cell = warGrid_ [y] [x];
				if (cell == null) {
					continue;
				} 
				for (int index = 0; index < cell.elementCount; index ++) {
					Fighter other = (Fighter)cell.elementData [index];
					if (fighter == other) {
						continue;
					}
					if (type != - 1 && other.type_ != type) {
						continue;
					}
					int xDist = JMath.Abs ((int)(other.x_ - fighter.x_));
					if ((fighter.dir_ == 1 && fighter.x_ < other.x_) || (fighter.dir_ == 3 && other.x_ < fighter.x_)) {
						if (xDist < ans) {
							ans = xDist;
							nearest = other;
						}
					}
				}
			}
		}
		return nearest;
	}

	/// <summary>
	/// Ends the battle with the enemy as winner, plays jingle 6, removes the pets with no living
	/// partner and goes to the result state.
	/// </summary>
	public void Retire()
	{
		this.warWinner_ = 1;
		apdat_.PlayJingle(6);
		ErasePet ();
		ChangeState (3);
	}

	
	public void AddCommandAttack(Fighter fighter, bool counterAttack)
	{
		AddCommandAttack(fighter, counterAttack, false);
	}
	
	/// <summary>
	/// Queues one or more attack commands with a chosen motion. Strikes come from the weapon's
	/// attackCount_ (at least 1), doubled when an active skill of type 3 fires outside a long reach
	/// strike. A fighter of type_ 2 or a character of type_ 3 always gets a single motion-21
	/// attack.
	/// </summary>
	public void AddCommandAttack(Fighter fighter, bool counterAttack, bool longReachStrike)
	{
		Character chara = fighter.GetCharacter();
		int armsType = fighter.GetArmsType();
		int skillType = fighter.GetSkillType();
		
		ItemData equip = fighter.GetEquip(0);
		
		int attackCount = 1;
		if (equip != null)
		{
			attackCount = AppData.ClampMin(equip.attackCount_, 1);
		}
		
		if (fighter.GetSkillType() == 3 && fighter.UseActiveSkill() && !longReachStrike)
		{
			attackCount *= 2;
		}
		
		
		if (fighter.type_ == 2 || chara.type_ == 3)
		{
			fighter.AddCommandAttack(21);
		}
		else
		{
			int motion = 21;
			bool motionDecided = false;
			// A type-2 skill replaces the motion only for soldier type 0 or a long reach strike,
			// and only when UseActiveSkill succeeds; each such use adds to skillCount_.
			if (skillType == 2)
			{
				if (fighter.soldierType_ == 0 || longReachStrike)
				{
					if (fighter.UseActiveSkill())
					{
						fighter.skillCount_ ++;
						motion = fighter.GetSkill().motion_;
						motionDecided = true;
					}
				}
			}
			if (!motionDecided)
			{
				// Arms types 3 and 4 use motion 24 on a counterattack and 34 or 30 otherwise,
				// except in a long reach strike.
				if (armsType == 3 && !longReachStrike)
				{
					if (counterAttack)
					{
						motion = 24;
					}
					else
					{
						motion = 34;
					}
				}
				else if (armsType == 4 && !longReachStrike)
				{
					if (counterAttack)
					{
						motion = 24;
					}
					else
					{
						motion = 30;
					}
	            }
	            else if (equip == null)
	            {
	                // Unarmed fighters pick 21, 23 or 22 with equal chance; armed ones draw by the
	                // weapon's strikeMotionRatio_, where draws 0 and 1 give 21 and 22 and any
	                // other draw gives 23.
	                int r = AppData.Random(3);
	                if (r == 0)
	                {
	                    motion = 21;
	                }
	                else if (r == 1)
	                {
	                    motion = 23;
	                }
	                else
	                {
	                    motion = 22;
	                }
	            }
	            else
	            {
	                int r = AppData.RandomChoice(equip.strikeMotionRatio_);
	                if (r == 0)
	                {
	                    motion = 21;
	                }
	                else if (r == 1)
	                {
	                    motion = 22;
	                }
	                else
	                {
	                    motion = 23;
	                }
				}
			}
			
			int startFrame = fighter.ConvertPosture(motion, fighter.posture_);

			MotionData m = this.apdat_.GetMotion(chara, motion, true);
				
			// Every strike after the first passes the motion's hit frame at the posture's start
			// frame, less 2 and negated; a hit frame of 8 gives -6.
			for (int j = 0; j < attackCount; j ++)
			{
				if (j == 0)
				{
					fighter.AddCommandAttack(motion);
				}
				else
				{
					fighter.AddCommandAttack(motion, -(m.attackFrame_[startFrame] - 2));
				}
			}
		}
	}

	/// <summary>
	/// Draws the corps info window: a 240 by 150 box centred in the view, which is 120 to 360 by 45
	/// to 195 at 480 by 240. In states 1 and 2 the box grows or shrinks with corpsInfoOpenFrame_.
	/// In state 3 it shows each soldier type's skill slots, the selected skill's name, user and
	/// effect, and the bow target setting with its arrows.
	/// </summary>
	internal void DrawCorpsInfo(Graphics g)
	{
		int boxW = AppData.ClampMax (240, VIEW_W);
		int boxH = 150;
		
		
		int boxBeginX = (VIEW_W - boxW) / 2;
		int boxBeginY = (VIEW_H - boxH) / 2;
		if (boxBeginY < 0) {
			boxBeginY = 0;
		}

		int boxEndX = boxBeginX + boxW;
		int boxEndY = boxBeginY + boxH;
		
		int boxX = boxBeginX + boxW / 2;
		int boxY = boxBeginY + boxH / 2;
		
		if (corpsInfoState_ == 1)
		{
			int w = Graph.Easing(0, boxW, 3, corpsInfoOpenFrame_, 80);
			int h = Graph.Easing(0, boxH, 3, corpsInfoOpenFrame_, 80);
			
			g.SetRenderMode(1, 220, 35);
			apdat_.DrawBox(g, boxX - w / 2, boxY - h / 2, boxX + w / 2, boxY + h / 2);
			g.SetRenderMode();
		}
		else if (corpsInfoState_ == 2)
		{
			int w = Graph.Easing(boxW, 0, 3, corpsInfoOpenFrame_, 80);
			int h = Graph.Easing(boxH, 0, 3, corpsInfoOpenFrame_, 80);
			
			g.SetRenderMode(1, 220, 35);
			apdat_.DrawBox(g, boxX - w / 2, boxY - h / 2, boxX + w / 2, boxY + h / 2);
			g.SetRenderMode();
		}
		else if (corpsInfoState_ == 3)
		{
			g.SetRenderMode(1, 230, 25);
			apdat_.DrawBox(g, boxX - boxW / 2, boxY - boxH / 2, boxX + boxW / 2, boxY + boxH / 2);
			g.SetRenderMode();
			
			int bx1 = boxX - boxW / 2;
			int bx2 = boxX + boxW / 2;
			int by1 = boxY - boxH / 2;
			int by2 = boxY + boxH / 2;
			
			int stepY = by1 + 10;
			
			
			int cursorX = int.MaxValue;
			int cursorY = int.MaxValue;

			// One row per soldier type, 18 pixels apart, each with the type's icon and name and
			// its slots aligned to the right edge.
			for (int type = 0; type < corpsInfoSkills_.Length; type ++)
			{
				apdat_.resBattle_.DrawSeb (g, bx1 + 10 + 5, stepY + 12, 15, type * 2);
				g.SetColor(60, 100, 200);
				g.DrawString(LF("10,,+1"), LordData.SOLDIERTYPENAMES[type], bx1 + 30, stepY);
				
				for (int index = 0; index < corpsInfoSkills_[type].Length; index ++)
				{
					// The last slot sits at bx2 - 24 and each earlier one 26 pixels left of it;
					// with bx2 = 360 and 5 slots, slot 0 lands at 232 and slot 4 at 336.
					int x = bx2 - 10 - (corpsInfoSkills_[type].Length - 1 - index) * 26 - 14;
					if (corpsInfoX_ == index && corpsInfoY_ == type)
					{
						g.SetColor(apdat_.COLOR_SELECT_BG);
						g.FillRect(x - 14 - 1, stepY - 1 - 1, 16, 16);
						cursorX = x + 8;
						cursorY = stepY + 5;
					}

					int tx = x - 14 - 6;
					int ty = stepY - 1 - 3;
					int tw = 26;
					int th = 20;
					// Touch areas of the edge slots grow by 50 pixels outward and those of the
					// first and last rows by 20, so taps just outside the grid still select a
					// slot.
					if(index == 0)
					{
						tx -= 50;
						tw += 50;
					}
					if(index == corpsInfoSkills_[type].Length - 1)
					{
						tw += 50;
					}
					if(type == 0)
					{
						ty -= 20;
						th += 20;
					}
					if(type == corpsInfoSkills_.Length - 1)
					{
						th += 20;
					}

					// The value (14 << 16) joined with slot and row is the 0xe0000 kind that
					// SetTouchValue unpacks into corpsInfoX_ and corpsInfoY_.
					surface.GameView.AddTouch(g, 23, tx, ty, tw, th, (14 << 16) | BitUtil.Join((sbyte)index, (sbyte)type));

                    apdat_.resCom_.DrawSebAnchor(g, x, stepY - 1, 71, 0, Graphics.LEFT | Graphics.BOTTOM);
					if (corpsInfoSkills_[type][index] != - 1)
					{// 魔法
                        apdat_.resCom_.DrawSebAnchor(g, x, stepY - 1, 20, apdat_.skillData_[corpsInfoSkills_[type][index]].icon_, Graphics.LEFT | Graphics.BOTTOM);
					}
				}
				
				stepY += 18;
			}
			// int.MaxValue marks that no slot is under the cursor, e.g. while the bow target row
			// is selected; then no cursor, skill or user is drawn.
			if (cursorX != int.MaxValue)
			{
                apdat_.resCom_.seb[10].Draw(g, cursorX, cursorY, apdat_.resCom_.img);
			}
			
			stepY += 4;
			
			SkillData skill = null;
			Character skillUser = null;
			if (cursorX != int.MaxValue && corpsInfoSkills_[corpsInfoY_][corpsInfoX_] != - 1)
			{
				// corpsInfoFighters_ holds character ids, which index apdat_.characters_ here.
				skillUser = this.apdat_.characters_[corpsInfoFighters_[corpsInfoY_][corpsInfoX_]];
				skill = apdat_.skillData_[corpsInfoSkills_[corpsInfoY_][corpsInfoX_]];
			}

			
			int stepX = bx1 + 10;
			g.SetColor(60, 100, 200);
			g.DrawString(LF("10,,+1"), "技能", stepX, stepY);
			if (skill != null)
			{
				g.SetColor(30, 30, 30);
				g.DrawString(LF("10,,+1"), skill.name_, stepX + 30, stepY);
			}
			
			stepX = bx1 + 100;
			g.SetColor(60, 100, 200);
			g.DrawString(LF("10,+10,+1"), "使用者", stepX, stepY);

			if (cursorX != int.MaxValue && corpsInfoSkills_[corpsInfoY_][corpsInfoX_] != - 1)
			{
				int seb = this.apdat_.GetEquipSeb(skillUser, 26);
				int bodyFrame = this.apdat_.GetBodyFrame(skillUser, 18, 0, true, 0);
				apdat_.DrawHuman(g, stepX + 45, stepY + 12, seb, bodyFrame, skillUser.id_);
				g.SetColor(30, 30, 30);
				g.DrawString(LF("10,,+1", g, skillUser.name_, 72), skillUser.name_, stepX + 64, stepY);
			}
			stepY += 18;
			g.SetColor(60, 100, 200);
			g.DrawString(LF("10,,+1"), "効果", bx1 + 10, stepY);
			if (skill != null)
			{
				stepX = bx1 + 10 + 24;
				g.SetColor(30, 30, 30);
				g.DrawString2(LF("10,,+1"), skill.explain_, stepX + (bx2 - stepX) / 2, stepY, Graphics.CENTER);
			}
			
			
			stepY += 18;
			
			g.SetColor(apdat_.COLOR_RULED_LINE);
			g.DrawLine(bx1 + 2, stepY, bx2 - 3, stepY, 1);
			
			// The arrow bobs between offsets 2 and 3 every 5 frames and points the other way when
			// the bow target row has focus.
			int wf = 2 + loopCounter_ / 5 % 2;
			if (corpsInfoY_ == corpsInfoSkills_.Length)
			{
				apdat_.resCom_.DrawSebAnchor(g, boxX, stepY + 1 - wf, 27, 2, Graphics.CENTER | Graphics.TOP);
			}
			else
			{
				apdat_.resCom_.DrawSebAnchor(g, boxX, stepY - 1 + wf, 27, 3, Graphics.CENTER | Graphics.TOP);
			}
			
			stepY += 9;
			
			g.SetColor(60, 100, 200);
			g.DrawString(LF("10,,+1"), "弓矢の攻撃対象", bx1 + 10, stepY);
			
			
			int ex = boxEndX - 60;
			int ew = 50;
			if (!Jp())
			{
				ew += 10;
			}
			
			bool foc = corpsInfoY_ == corpsInfoSkills_.Length;
			if (foc)
			{
				g.SetColor(apdat_.COLOR_COMMAND_BG);
				g.FillRect(ex - ew / 2 - 1, stepY - 1, ew + 2, 14);
			}
			
			stepX = ex - ew / 2 - 1;
			g.SetColor(!foc ? Graphics.GetColorOfRGB(30, 30, 30) : apdat_.COLOR_COMMAND_TEXT);
			// Save slot 48 is the bow target: 0 leaves the choice to the archers, and 1 to 4 name
			// soldier type 0 to 3, shown with that type's name and icon.
			if (this.apdat_.save_.ints[48] == 0)
			{
				g.DrawString("おまかせ", stepX + ew / 2, stepY, Graphics.CENTER);
			}
			else
			{
				int targetType = this.apdat_.save_.ints[48] - 1;
				g.DrawString(LF("10,+3,+1"), LordData.SOLDIERTYPENAMES[targetType], stepX, stepY);
				apdat_.resBattle_.DrawSeb (g, stepX + ew - 14 + (!Jp() ? 3 : 0), stepY + 14, 15, 10 + targetType * 2);
			}
			
			// The side arrows bob outward through offsets 2 to 5. Their touch values step the
			// setting around 0 to 4 with wraparound, so left from 0 gives 4 and right from 4 gives
			// 0. Each also carries the 0xe0000 value for slot 0 of the bow row,
			// corpsInfoSkills_.Length.
			wf = 2 + loopCounter_ / 5 % 4;
			const int targetChoices = 5;
			surface.GameView.AddTouch(g, 28, ex - ew / 2 - 6 - wf, stepY + 6, this.apdat_.resCom_.seb[1], Graphics.VCENTER | Graphics.RIGHT, (15 << 16) | ((apdat_.save_.ints[48] - 1 + targetChoices) % targetChoices), TouchOption.Create().Margin(50, 5, 20, 20)
			                .ExtendValues((14 << 16) | BitUtil.Join((sbyte)0, (sbyte)corpsInfoSkills_.Length)));
			surface.GameView.AddTouch(g, 29, ex + ew / 2 + 2 + wf, stepY + 6, this.apdat_.resCom_.seb[1], Graphics.VCENTER | Graphics.LEFT, (15 << 16) | ((apdat_.save_.ints[48] + 1 + targetChoices) % targetChoices), TouchOption.Create().Margin(5, 50, 20, 20)
			                .ExtendValues((14 << 16) | BitUtil.Join((sbyte)0, (sbyte)corpsInfoSkills_.Length)));
		}
	}

	public void ClearScript()
	{
		script_.RemoveAllElements();
	}
	
	/// <summary>
	/// Each queued command is an object[] holding an int[] whose first element is the code Script
	/// reads: 0 event, 1 wait, 2 state change, 3 fade out, 4 special followed by its arguments.
	/// </summary>
	public void AddCommandWait(int wait)
	{
		script_.AddElement(new object[]{new int[]{1, wait}});
	}
	
	public void AddCommandEvent(int evtId)
	{
		script_.AddElement(new object[]{new int[]{0, evtId}});
	}
	
	public void AddCommandState(int state)
	{
		script_.AddElement(new object[]{new int[]{2, state}});
	}

	public void AddCommandFadeOut()
	{
		script_.AddElement(new object[]{new int[]{3}});
	}
	
	public void AddCommandSpecial(int[] arg)
	{
		if (arg == null) {
			arg = new int[0];
		}
		int[] p = new int[arg.Length + 1];
		p[0] = 4;
		if (arg.Length > 0) {
			JSystem.Arraycopy(arg, 0, p, 1, arg.Length);
		}
		script_.AddElement(new object[]{p});
	}
	
	/// <summary>
	/// Runs the head of the queue. Events, state changes, fades and specials are removed at once,
	/// and the next command runs in the same frame. A wait counts down once per call and, when it
	/// reaches 0, is removed and its successor runs in the same call. Any other code stops the loop
	/// and stays at the head.
	/// </summary>
	public void Script()
	{
		while (this.script_.elementCount > 0)
		{
			object[] a = (object[])this.script_.elementData[0];
			int[] prop = (int[])a[0];
			int type = prop[0];
			if (type == 1)// wait
			{
				// The ref local decrements the count inside the queued array itself; e.g.
				// AddCommandWait(30) followed by AddCommandState(1) changes state on the 30th
				// call.
				ref int frame = ref(prop[1]);
				frame --;
				if (frame <= 0)
				{
					this.script_.RemoveElementAt(0);
					continue;
				}
			}
			else if (type == 0)// event
			{
				this.apdat_.ExecEvent(prop[1], this.apdat_.save_.strs[AppData.SAVES_PLACE], null);
				this.script_.RemoveElementAt(0);
				continue;
			}
			else if (type == 2)// change
			{
				this.ChangeState(prop[1]);
				this.script_.RemoveElementAt(0);
				continue;
			}
			else if (type == 3)// fade
			{
				fadeType_ = 1;
				this.script_.RemoveElementAt(0);
				continue;
			}
			else if (type == 4)
			{
				this.script_.RemoveElementAt(0);
				continue;
			}
			break;
		}
	}



	/// <summary>
	/// Returns the index of the road whose span [r[1], r[1] + r[2]) holds pos. Positions at or
	/// before 0 give the first road, positions at or past the stage distance the last, and a gap
	/// between roads gives -1. With roads {_,0,100} and {_,100,200}, pos 150 gives 1 and pos 100
	/// gives 1.
	/// </summary>
	public int GetRoadIndex(int pos)
	{
		if (pos <= 0)
		{
			return 0;
		}
		if (pos >= this.stage_.distance_)
		{
			return this.stage_.roadList_.Length - 1;
		}
		for (int i = 0; i < this.stage_.roadList_.Length; i ++)
		{
			int[] r = this.stage_.roadList_[i];
			if (r[1] <= pos && pos < r[1] + r[2])
			{
				return i;
			}
		}
		return - 1;
	}
	
	/// <summary>
	/// The road entry itself, or null where GetRoadIndex finds none.
	/// </summary>
	public int[] GetRoad(int pos)
	{
		int index = GetRoadIndex(pos);
		if (index == - 1)
		{
			return null;
		}
		return this.stage_.roadList_[index];
	}

	public int[] GetFormationPosition(int xi, int yi, int dir)
	{
		return GetFormationPosition(xi, yi, dir, stage_.lines_);
	}
	
	public int[] GetFormationPosition(int xi, int yi, int dir, int lines)
	{
		return GetFormationPosition(xi, yi, dir, lines, 100);
	}

    public override int GetTouchValue(int type, int index)
    {
        // The upper 16 bits select the kind of touch value; kind 0xe0000 (14 << 16) is the corps
        // info cursor, packed from slot and row, and the base form handles every other kind.
        type &= unchecked((int)0xffff0000);
        switch (type) {
            case 0xe0000: {
                return BitUtil.Join((sbyte)this.corpsInfoX_, (sbyte)this.corpsInfoY_);
            }
        }
        return base.GetTouchValue(type, index);
    }

    public override void SetTouchValue(int type, int value)
    {
        type &= unchecked((int)0xffff0000);
        switch (type) {
            case 0xe0000: {
                // The cursor is unpacked from the low 16 bits of the value into its slot and row.
                this.corpsInfoX_ = BitUtil.Split((short)value)[0];
                this.corpsInfoY_ = BitUtil.Split((short)value)[1];
            } break;
            default: {
                base.SetTouchValue(type, value);
            } break;
        }
    }

    public override bool OnTouchEvent(TouchEvent e)
    {
        // Component 18 is the camera area that Draw registers over the battlefield. Its events go
        // to OnTouchCamera and return false; any other component returns true.
        if (e.component.id == 18) {
            OnTouchCamera(e.type, e.component.value, e);
            return false;
        }
        return true;
    }

	/// <summary>
	/// Copies the stage's position into the shared getFormationPosition_tmp, so every call returns
	/// the same array. A caller must read both values before the next call, as ResetFormation does.
	/// </summary>
	public int[] GetFormationPosition(int xi, int yi, int dir, int lines, int percent)
	{
		int[] xzTmp = this.stage_.GetFormationPosition(xi, yi, dir, lines, true, percent);
		getFormationPosition_tmp[0] = xzTmp[0];
		getFormationPosition_tmp[1] = xzTmp[1];
		return getFormationPosition_tmp;
	}

	//---------------------------------------
	// The battle: constants, state, Init, Update and Draw
	//---------------------------------------
	public const int VIEW_W = 480;
	/// <summary>
	/// The battlefield view lies below a 40-pixel power bar (VIEW_Y) and above a 40-pixel bottom
	/// bar, which the camera touch area leaves out.
	/// </summary>
	public const int VIEW_H = 240;
	public const int VIEW_X = 0;
	public const int VIEW_Y = 40;
	public const int BOTTOM_INFO_BAR = 40;
	public const int BASELINE = 40;
	public const int WARCAVALRY_SPEED = 6;
	public const int EFFID_POWERUP = 11;
	public const int EFFID_SKILLICON = 12;
	public const int EFFID_SKILLNAME = 13;
	public const int TIMEZONE_MORNING = 360;
	public const int TIMEZONE_NIGHT = 1080;
	public const int TURN_NUM = 4;
	public const int GROUP_FRAMES = 240;
	public const int TURN_END_FRAMES = 30;
	public const int SKILL_TYPE_NUM = 6;
	public const int CORPS_SLOTS = 5;
	public const int REACH = 30;
	public const int BOW_REACH = 300;
	public const int SIGHT = 600;
	/// <summary>Frames each effect kind lasts (kind 1 by its frames); -1 the whole battle.</summary>
	private static readonly int[] EFFECT_FRAMES = { 20, 0, 10, 10, 10, -1, 20, 20, 20, 30, 20, 20, 20, 10 };
	/// <summary>Soft keys per state: corps info and retire; the result has none.</summary>
	private static readonly int[][] softLabels_ = { new int[] { 6, 4 }, new int[] { 6, 4 }, new int[] { 6, 4 }, new int[] { 0, 0 } };
	/// <summary>
	/// Row n-1 lists the lines used by a rank of n fighters on a 5-line stage, the first entry for
	/// the rank's highest score; POSITIONS2 does the same for stages of at most 3 lines.
	/// </summary>
	private readonly int[][] POSITIONS = { new int[] { 2 }, new int[] { 1, 3 }, new int[] { 2, 1, 3 }, new int[] { 1, 3, 0, 4 }, new int[] { 2, 1, 3, 0, 4 } };
	private readonly int[][] POSITIONS2 = { new int[] { 1 }, new int[] { 0, 2 }, new int[] { 1, 0, 2 } };

	/// <summary>0 opening, 1 a turn, 2 between turns, 3 the result.</summary>
	public int state_;
	public int frame_;
	public int mode_;
	public int loopCounter_;
	/// <summary>
	/// Set to 1 by the fade command; Update then ends the form once the queue is empty.
	/// </summary>
	public int fadeType_ = -1;
	public int fighterId_;
	public FastVector allFighters_ = new FastVector();
	public FastVector[] fighters_ = { new FastVector(), new FastVector(), new FastVector() };
	public FastVector players_ = new FastVector();
	public FastVector enemies_ = new FastVector();
	/// <summary>
	/// Fallen fighters, still updated by UpdateWorld after they leave the fighter lists.
	/// </summary>
	public FastVector pop_ = new FastVector();
	public FastVector flights_ = new FastVector();
	public FastVector effects_ = new FastVector();
	public FastVector script_ = new FastVector();
	/// <summary>
	/// A snapshot of allFighters_ taken in Init right after both sides are added.
	/// </summary>
	public Fighter[] system_managed_fighters_;
	public object[] villagers_;
	public object stageChips_;
	public object shotAsigarus_;
	public object shotAsigaruCamera_;
	public object tacticsPowerUpEffect_;
	public StageData stage_;
	public LordData[] warLords_;
	/// <summary>
	/// Indexed by line and grid column; rebuilt every frame by UpdateGrid and read by
	/// GetFrontFighter.
	/// </summary>
	public FastVector[][] warGrid_;
	/// <summary>
	/// For each 60-pixel column of the stage, the scenery entries that overlap it.
	/// </summary>
	public int[][][] bspList_;
	public int drawCheckCount_;
	public int camX_;
	public int camY_;
	public int scale_ = 100;
	public int pinchScaleValue_ = 100;
	public int buildDownX_;
	public int buildDownY_;
	public bool buildLock_;
	public java.util.Vector touchCameraPoint_ = new java.util.Vector();
	public bool frameSkip_;
	/// <summary>
	/// Minutes since midnight, shown by Draw as h:mm; showDate_ is the eased time between turns.
	/// </summary>
	public int date_;
	public int startDate_;
	public int showDate_;
	public int time_;
	public int timeMax_ = 1;
	public bool isMorning_;
	public int morningRatio_;
	public int nightRatio_;
	public int sunsetRatio_;
	public int warTurn_;
	/// <summary>
	/// -1 while undecided, 0 when the player wins, 1 when the enemy wins.
	/// </summary>
	public int warWinner_ = -1;
	public int warMode_;
	public int warFrontLine_;
	public int warAttackTime_;
	public int warAttackCount_;
	public int currentFighter_;
	public int currentFighterFrame_;
	public int[] warDamage_ = new int[2];
	public int[] warDamageFrame_ = new int[2];
	/// <summary>Per side and soldier type.</summary>
	public int[][] soldierHp_ = JTool.MakeArray<int[][]>(2, 4);
	public int[][] soldierHpBegin_ = JTool.MakeArray<int[][]>(2, 4);
	public int[][] soldierPower_ = JTool.MakeArray<int[][]>(2, 4);
	public int[][] soldierPowerMax_ = JTool.MakeArray<int[][]>(2, 4);
	public int[][] soldierPowerShow_ = JTool.MakeArray<int[][]>(2, 4);
	public int[][] soldierDamage_ = JTool.MakeArray<int[][]>(2, 4);
	public int[][] soldierDamageFrame_ = JTool.MakeArray<int[][]>(2, 4);
	public int damageExplainFrame_;
	public int[][][] tacticsTable_ = new int[2][][];
	public int[][][] tacticsList_ = new int[2][][];
	public int[][][] tacticsIconPosition_ = new int[2][][];
	public int[][] tacticsCurrent_ = JTool.MakeArray<int[][]>(2, 4);
	public int[][] tacticsFrame_ = JTool.MakeArray<int[][]>(2, 4);
	/// <summary>
	/// Scratch buffers overwritten by each UpdateTactics(lord, soldierType) call.
	/// </summary>
	public int[] updateTactics_list = new int[SKILL_TYPE_NUM];
	public FastVector updateTactics_result = new FastVector();
	/// <summary>Per soldier type and slot: a player's skill id (-1 none) and its user.</summary>
	public int[][] corpsInfoSkills_ = JTool.MakeArray<int[][]>(4, CORPS_SLOTS);
	public int[][] corpsInfoFighters_ = JTool.MakeArray<int[][]>(4, CORPS_SLOTS);
	/// <summary>Corps info window: 0 closed, 1 opening, 3 open, 2 closing.</summary>
	public int corpsInfoState_;
	public int corpsInfoOpenFrame_;
	public int corpsInfoX_;
	public int corpsInfoY_;
	/// <summary>
	/// Shared result arrays handed out by the methods they are named after and overwritten by the
	/// next call.
	/// </summary>
	public int[] getFormationPosition_tmp = new int[2];
	public int[] getGrid_result = new int[2];
	public int[] getScaleRange_tmp = new int[2];

	public ActionForm() : base(3)
	{
	}

	/// <summary>The villagers against the stage's enemies, in formation at 7:20, the camera on
	/// the middle; an opening script starts the first turn.</summary>
	public override bool Init()
	{
		app_.SetOrientation(1);
		stage_ = apdat_.stageData_;
		// Lord 0 is named after the saved family, lord 1 is the enemy army.
		warLords_ = new LordData[] { new LordData(apdat_.save_.strs[AppData.SAVES_FAMILY] + "軍"), new LordData("敵軍") };
		// Every human in apdat_.allHumans_ joins the player side through its character, and every
		// character listed in the stage joins the enemy side.
		for (int i = 0; i < apdat_.allHumans_.elementCount; i++)
		{
			AddSide(0, ((game.Human)apdat_.allHumans_.elementData[i]).characterIndex_);
		}
		foreach (int chara in stage_.enemies_)
		{
			AddSide(1, chara);
		}
		system_managed_fighters_ = new Fighter[allFighters_.elementCount];
		System.Array.Copy(allFighters_.elementData, system_managed_fighters_, system_managed_fighters_.Length);
		// All slots start at -1 so that the first free slot can be found with IndexOf below.
		AppData.ArrayInit(corpsInfoSkills_, -1);
		for (int lord = 0; lord < 2; lord++)
		{
			// Tactics lists start empty, so the first UpdateTactics reports nothing dropped. Each
			// type's icon slot is at x 80 + 70*type, on row 4 for the player and 20 for the enemy;
			// Draw writes the power text there too.
			tacticsTable_[lord] = JTool.MakeArray<int[][]>(4, SKILL_TYPE_NUM);
			tacticsList_[lord] = JTool.MakeArray<int[][]>(4, 0);
			tacticsIconPosition_[lord] = new int[4][];
			for (int type = 0; type < 4; type++)
			{
				tacticsIconPosition_[lord][type] = new int[] { 80 + type * 70, 4 + lord * 16 };
			}
		}
		for (int i = 0; i < allFighters_.elementCount; i++)
		{
			Fighter f = (Fighter)allFighters_.elementData[i];
			int lord = f.type_ == 0 ? 0 : 1;
			// A side's hp pool per soldier type is the sum of its fighters' hp. Player fighters
			// with a skill fill the first free slot of their type's row; skills beyond CORPS_SLOTS
			// per type are not listed.
			soldierHpBegin_[lord][f.soldierType_] += f.hp_;
			int slot = System.Array.IndexOf(corpsInfoSkills_[f.soldierType_], -1);
			if (lord == 0 && f.GetSkill() != null && slot != -1)
			{
				corpsInfoSkills_[f.soldierType_][slot] = f.GetSkill().id_;
				corpsInfoFighters_[f.soldierType_][slot] = f.GetCharacter().id_;
			}
		}
		for (int lord = 0; lord < 2; lord++)
		{
			for (int type = 0; type < 4; type++)
			{
				soldierHp_[lord][type] = soldierHpBegin_[lord][type];
				// Maximum power is a tenth of the pool, rounded up: 95 hp gives 10 and 0 hp gives
				// 0.
				soldierPowerMax_[lord][type] = (soldierHpBegin_[lord][type] + 9) / 10;
				soldierPower_[lord][type] = soldierPowerShow_[lord][type] = soldierPowerMax_[lord][type];
			}
		}
		// Each scenery entry {object, x, y, h, stamp} is listed in every 60-pixel column it spans.
		System.Collections.Generic.List<int[]>[] columns = new System.Collections.Generic.List<int[]>[stage_.distance_ / 60 + 1];
		for (int i = 0; i < columns.Length; i++)
		{
			columns[i] = new System.Collections.Generic.List<int[]>();
		}
		foreach (int[] o in stage_.objects_)
		{
			int[] entry = { o[0], o[1], o[2], o[3], -1 };
			int[] rect = apdat_.stageObjectData_[o[0]].brect_;
			// An object spans the columns from (x + rect[0]) / 60 to (x + rect[0] + rect[2]) / 60,
			// clamped to the stage. E.g. x 100 with rect[0] -20 and rect[2] 90 covers columns 1
			// and 2, both holding the same entry array.
			for (int c = AppData.Clamp((o[1] + rect[0]) / 60, 0, columns.Length - 1); c <= AppData.Clamp((o[1] + rect[0] + rect[2]) / 60, 0, columns.Length - 1); c++)
			{
				columns[c].Add(entry);
			}
		}
		bspList_ = System.Array.ConvertAll(columns, c => c.ToArray());
		// One row per stage line and one cell per pixel column up to the stage distance.
		warGrid_ = JTool.MakeArray<FastVector[][]>(stage_.lines_, stage_.distance_ + 1);
		// The formation needs the fighter lists and stage_ filled above; the time is then set to
		// 7:20, with showDate_ equal so no easing shows.
		ResetFormation();
		SetWarTime(0);
		showDate_ = date_;
		UpdateDayTime();
		ChangeState(0);
		// The camera starts centred on the stage middle, where the two formations face each other.
		camX_ = stage_.distance_ / 2 - VIEW_W / 2;
		// The opening script waits 30 frames, then starts the first turn.
		AddCommandWait(30);
		AddCommandState(1);
		return true;
	}

	private void AddSide(int lord, int chara)
	{
		Fighter f = new Fighter(lord, chara);
		f.form_ = this;
		// Soldier type 1 moves at WARCAVALRY_SPEED, every other type at 4. Enemies are also listed
		// in enemies_, which Act and War walk.
		f.speed_ = f.maxSpeed_ = f.soldierType_ == 1 ? WARCAVALRY_SPEED : 4;
		AddFighter(f);
		if (lord == 1)
		{
			enemies_.AddElement(f);
		}
	}

	/// <summary>
	/// Morning before 12:00 gives full morning light; any time outside the morning gives full
	/// night. The sunset ratio eases from 0 to 255 by the minutes past 15:00.
	/// </summary>
	internal void UpdateDayTime()
	{
		isMorning_ = CheckMorning();
		morningRatio_ = isMorning_ && date_ < 12 * 60 ? 255 : 0;
		sunsetRatio_ = Graph.Easing(0, 255, 180, date_ - 15 * 60, 0);
		nightRatio_ = isMorning_ ? 0 : 255;
	}

	/// <summary>One frame: the camera, the script, the corps info window, then the war: turns of
	/// two action groups, the winner when a side's power is gone or the last turn ends, and the
	/// result until the player closes it.</summary>
	public override bool Update()
	{
		loopCounter_++;
		if (touchCameraPoint_.Size() > 0)
		{
			// The newest drag delta moves the camera once.
			int[] delta = (int[])touchCameraPoint_.ElementAt(0);
			camX_ -= delta[0];
			delta[0] = delta[1] = 0;
		}
		// The camera stays between 0 and the stage distance less the view width, or at 0 for a
		// narrow stage; e.g. distance 2000 and width 480 allow 0 to 1520.
		camX_ = AppData.Clamp(camX_, 0, AppData.ClampMin(stage_.distance_ - GetGameWidth(), 0));
		Script();
		// The damage explanation (event 184) follows the enemy's last loss, on the result too.
		if (damageExplainFrame_ > 0 && --damageExplainFrame_ == 0)
		{
			AddCommandEvent(184);
		}
		// After a fade the form keeps running until the queued commands are done, then returns
		// whatever removing itself from the form manager returns.
		if (fadeType_ == 1)
		{
			return script_.elementCount > 0 || formMan_.Remove(this);
		}
		if (UpdateCorpsInfo())
		{
			return true;
		}
		// The result waits for select, then fades and closes after a 10-frame wait that the script
		// counts down.
		if (state_ == 3)
		{
			if (canvas_.CheckKeyPulse(Canvas.KEY_SELECT))
			{
				AddCommandFadeOut();
				AddCommandWait(10);
			}
			return true;
		}
		if (apdat_.IsPushSoftLabel(4))
		{
			// The opening script must not start a turn after the retreat.
			ClearScript();
			Retire();
			return true;
		}
		frame_++;
		UpdateGrid();
		if (state_ == 1)
		{
			War();
		}
		else if (state_ == 2 && frame_ == 1 && ++warTurn_ < TURN_NUM)
		{
			SetWarTime(warTurn_);
			UpdateDayTime();
		}
		else if (state_ == 2 && warTurn_ >= TURN_NUM)
		{
			warWinner_ = AppData.Sum(soldierPower_[0]) >= AppData.Sum(soldierPower_[1]) ? 0 : 1;
			ChangeState(3);
		}
		else if (state_ == 2 && frame_ >= TURN_END_FRAMES)
		{
			ChangeState(1);
		}
		else if (state_ == 2)
		{
			// The sun moves on to the clock before the next turn starts.
			showDate_ = Graph.Easing(showDate_, date_, TURN_END_FRAMES - 1 - frame_, 1, 0);
		}
		UpdateWorld();
		return true;
	}

	/// <summary>A turn: the player's group acts, then the enemy's; each acting fighter marches
	/// on the nearest enemy ahead and attacks it within reach.</summary>
	private void War()
	{
		// When warMode_ is 0, tactics are refreshed and the player's group is set up before anyone
		// acts.
		if (warMode_ == 0)
		{
			UpdateTactics();
			SetWarActionGroup(0);
		}
		currentFighterFrame_++;
		FastVector side = currentFighter_ == 0 ? players_ : enemies_;
		// No new action after the group's frames, so that its last shots can land.
		for (int i = side.elementCount - 1; i >= 0 && currentFighterFrame_ < GROUP_FRAMES; i--)
		{
			Fighter f = (Fighter)side.elementData[i];
			if (f.script_.elementCount == 0 && f.hp_ > 0)
			{
				Act(f);
			}
		}
		// A side whose total power is gone ends the battle; if the enemy's is gone the player
		// wins, which also covers both sides at 0.
		if (AppData.Sum(soldierPower_[0]) <= 0 || AppData.Sum(soldierPower_[1]) <= 0)
		{
			warWinner_ = AppData.Sum(soldierPower_[1]) <= 0 ? 0 : 1;
			ChangeState(3);
		}
		else if (currentFighterFrame_ >= GROUP_FRAMES && !CheckFlight())
		{
			if (currentFighter_ == 0)
			{
				SetWarActionGroup(1);
			}
			else
			{
				ChangeState(2);
			}
		}
	}

	/// <summary>
	/// Gives one idle fighter an action. It finds the nearest opposing fighter within SIGHT across
	/// all lines; a fighter of type_ 0 looks for type_ 1 and any other for type_ 0. With a target
	/// in reach it attacks; otherwise it marches toward the target, or 40 pixels ahead when there
	/// is none.
	/// </summary>
	private void Act(Fighter f)
	{
		int ahead = f.dir_ == 1 ? 1 : -1;
		Fighter target = GetFrontFighter(f, SIGHT, 0, stage_.lines_ - 1, f.type_ == 0 ? 1 : 0);
		// Player archers aim at the soldier type the bow-target setting names (0 leaves it to them).
		int aim = apdat_.save_.ints[48] - 1;
		// When the bow target is set, a player archer switches to the last enemy in enemies_ of
		// that soldier type that is ahead and within BOW_REACH.
		for (int i = 0; f.type_ == 0 && f.soldierType_ == 2 && aim >= 0 && i < enemies_.elementCount; i++)
		{
			Fighter e = (Fighter)enemies_.elementData[i];
			if (e.soldierType_ == aim && (e.x_ - f.x_) * ahead > 0 && JMath.Abs((int)(e.x_ - f.x_)) <= BOW_REACH)
			{
				target = e;
			}
		}
		if (target == null)
		{
			// The step ahead stays within the stage, from 0 to its distance.
			f.AddCommandMove(AppData.Clamp((int)f.x_ + ahead * 40, 0, stage_.distance_), (int)f.z_);
			return;
		}
		// Archers stop within their bow reach and shoot from there.
		int reach = f.soldierType_ == 2 ? BOW_REACH : REACH;
		if (JMath.Abs((int)(target.x_ - f.x_)) <= reach)
		{
			f.actTarget_ = target.id_;
			f.actType_ = 0;
			AddCommandAttack(f, false);
			return;
		}
		// The fighter halts half its reach short of the target. An archer at 100 aiming at 600
		// moves to 450; a melee fighter stops 15 pixels short.
		f.AddCommandMove((int)target.x_ - ahead * reach / 2, (int)f.z_);
	}

	/// <summary>The standing fighter of the healer's side that lost the most hp, or null.</summary>
	public Fighter GetWounded(Fighter healer)
	{
		// The healer's side is players_ if it is listed there and enemies_ otherwise. Lost hp is
		// the hp status less current hp; on equal losses the first fighter found is kept.
		FastVector side = players_.IndexOf(healer) != -1 ? players_ : enemies_;
		Fighter wounded = null;
		for (int i = 0; i < side.elementCount; i++)
		{
			Fighter f = (Fighter)side.elementData[i];
			int lost = f.GetStatus(Fighter.STATUS_HP) - f.hp_;
			if (f.hp_ > 0 && lost > 0 && (wounded == null || lost > wounded.GetStatus(Fighter.STATUS_HP) - wounded.hp_))
			{
				wounded = f;
			}
		}
		return wounded;
	}

	/// <summary>Puts every fighter into the grid cell of its line and x.</summary>
	private void UpdateGrid()
	{
		// Every cell is cleared and then refilled from scratch, so a cell holds only fighters
		// placed this frame. Rows come from the formation line yi_, not from z_.
		foreach (FastVector[] row in warGrid_)
		{
			System.Array.Clear(row);
		}
		for (int i = 0; i < allFighters_.elementCount; i++)
		{
			Fighter f = (Fighter)allFighters_.elementData[i];
			f.gridXi_ = GetGridX((int)f.x_);
			FastVector[] row = warGrid_[GetGridZ(f.yi_)];
			if (row[f.gridXi_] == null)
			{
				row[f.gridXi_] = new FastVector();
			}
			row[f.gridXi_].AddElement(f);
		}
	}

	/// <summary>Fighters, the fallen, projectiles and effects advance a frame; the shown power
	/// follows the power.</summary>
	private void UpdateWorld()
	{
		// A copy of both lists, so that a fighter that falls this frame is updated once.
		object[] fighters = new object[allFighters_.elementCount + pop_.elementCount];
		// Fighters are updated from the end of the copy, fallen ones first. Projectiles whose
		// Update returns false are dropped.
		System.Array.Copy(allFighters_.elementData, fighters, allFighters_.elementCount);
		System.Array.Copy(pop_.elementData, 0, fighters, allFighters_.elementCount, pop_.elementCount);
		for (int i = fighters.Length - 1; i >= 0; i--)
		{
			Fighter f = (Fighter)fighters[i];
			f.Update();
			f.Move();
		}
		for (int i = flights_.elementCount - 1; i >= 0; i--)
		{
			if (!((Flight)flights_.elementData[i]).Update())
			{
				flights_.RemoveElementAt(i);
			}
		}
		for (int i = effects_.elementCount - 1; i >= 0; i--)
		{
			object[] effect = (object[])effects_.elementData[i];
			int[] info = (int[])effect[0];
			// Effect kind 1 lasts its frame list's length times info[6], e.g. 4 images at 3 frames
			// each give 12. Other kinds use EFFECT_FRAMES, and a negative length is never reached,
			// so such effects stay.
			int frames = info[0] == 1 ? ((int[])effect[1]).Length * info[6] : EFFECT_FRAMES[info[0]];
			if (++info[4] >= frames && frames >= 0)
			{
				effects_.RemoveElementAt(i);
			}
		}
		for (int lord = 0; lord < 2; lord++)
		{
			for (int type = 0; type < 4; type++)
			{
				// The shown power steps one unit per frame toward the real power, so a drop from
				// 10 to 6 shows over 4 frames.
				soldierPowerShow_[lord][type] += System.Math.Sign(soldierPower_[lord][type] - soldierPowerShow_[lord][type]);
			}
		}
	}

	/// <summary>Opens, closes and works the corps info window; true while it holds the war.</summary>
	private bool UpdateCorpsInfo()
	{
		// While the window is closed, only soft key 6 outside the result opens it. Otherwise this
		// returns false and the war goes on.
		if (corpsInfoState_ == 0 && (state_ == 3 || !apdat_.IsPushSoftLabel(6)))
		{
			return false;
		}
		if (corpsInfoState_ != 3)
		{
			// Opening and closing each take a few frames of counting. Opening goes 0 to 1, with
			// the frame counted 0, 1, 2, and turns to 3 at frame 3; closing goes from 2 back to 0
			// the same way. While in motion, the window holds the war.
			corpsInfoOpenFrame_ = corpsInfoState_ == 0 ? 0 : corpsInfoOpenFrame_ + 1;
			corpsInfoState_ = corpsInfoState_ == 0 ? 1 : corpsInfoOpenFrame_ < 3 ? corpsInfoState_ : corpsInfoState_ == 1 ? 3 : 0;
			return true;
		}
		if (apdat_.IsPushSoftLabel(6))
		{
			corpsInfoState_ = 2;
			corpsInfoOpenFrame_ = 0;
		}
		// Rows 0 to 3 are the soldier types; row 4, one past the last, is the bow target setting.
		int rows = corpsInfoSkills_.Length;
		if (canvas_.CheckKeyRepeat(Canvas.KEY_UP | Canvas.KEY_DOWN))
		{
			corpsInfoY_ = AppData.Clamp(corpsInfoY_ + (canvas_.CheckKeyState(Canvas.KEY_UP) ? -1 : 1), 0, rows);
		}
		if (canvas_.CheckKeyRepeat(Canvas.KEY_LEFT | Canvas.KEY_RIGHT))
		{
			int step = canvas_.CheckKeyState(Canvas.KEY_LEFT) ? -1 : 1;
			if (corpsInfoY_ == rows)
			{
				// On the bow row, left and right cycle the setting through 0 to 4 with wraparound,
				// e.g. 0 minus 1 gives 4. Elsewhere they move the slot within the CORPS_SLOTS
				// columns.
				apdat_.save_.ints[48] = (apdat_.save_.ints[48] + step + 5) % 5;
			}
			else
			{
				corpsInfoX_ = AppData.Clamp(corpsInfoX_ + step, 0, CORPS_SLOTS - 1);
			}
		}
		return true;
	}

	/// <summary>The scene through the z-sorted list, the camera's touch area, each side's power
	/// by soldier type, the clock, the result and the corps info window.</summary>
	public override void Draw(Graphics g)
	{
		// The z-sort list is rebuilt every frame from the camera window before it is drawn.
		apdat_.ClearZSortObjects(0);
		MakeZObjects(camX_, camY_, VIEW_X, VIEW_Y, GetGameWidth(), GetGameHeight(), g);
		apdat_.Zsort(0);
		// The world is drawn at scale_/100 from the view's top-left corner.
		g.SetOrigin(VIEW_X - VIEW_X * scale_ / 100, VIEW_Y - VIEW_Y * scale_ / 100);
		g.SetScale(scale_ / 100f, scale_ / 100f);
		apdat_.DrawZSortObjects(g, 0);
		g.SetScale(1, 1);
		g.SetOrigin(0, 0);
		// Component 18 covers the battlefield between the power bar and the bottom bar;
		// OnTouchEvent routes it to the camera.
		surface.GameView.AddTouch(g, 18, VIEW_X, VIEW_Y, view_.GetGameWidth() - VIEW_X, view_.GetGameHeight() - VIEW_Y - BOTTOM_INFO_BAR, 0);
		// A tap on the power bar presses soft key 1 (the corps info).
		surface.GameView.AddTouch(g, surface.GameView.TOUCH_KEY, 0, 0, VIEW_W, VIEW_Y, 21);
		g.SetColor(0, 0, 0);
		// Each side's name is followed by the shown power of each soldier type at the same slots
		// the tactic icons start from.
		for (int lord = 0; lord < 2; lord++)
		{
			g.DrawString(warLords_[lord].name_, 4, 4 + lord * 16);
			for (int type = 0; type < 4; type++)
			{
				g.DrawString(LordData.SOLDIERTYPENAMES[type] + soldierPowerShow_[lord][type], tacticsIconPosition_[lord][type][0], tacticsIconPosition_[lord][type][1]);
			}
		}
		// Icons of dropped tactics (effect kind 9) move off the power bar; a negative frame waits.
		for (int i = 0; i < effects_.elementCount; i++)
		{
			int[] info = (int[])((object[])effects_.elementData[i])[0];
			if (info[0] == 9 && info[4] >= 0)
			{
				apdat_.resCom_.DrawSeb(g, info[1] + info[5] * info[4], info[2] + info[6] * info[4], 20, info[3]);
			}
		}
		// The clock shows date_ as h:mm, e.g. 440 as 7:20 and 1290 as 21:30.
		g.DrawString(date_ / 60 + ":" + (date_ % 60).ToString("00"), VIEW_W - 4, 4, Graphics.RIGHT);
		if (state_ == 3)
		{
			// Only warWinner_ 0 shows the victory text; any other value shows the defeat text.
			g.DrawString(warWinner_ == 0 ? "勝利" : "敗北", VIEW_W / 2, VIEW_Y + VIEW_H / 2, Graphics.CENTER);
		}
		if (corpsInfoState_ != 0)
		{
			DrawCorpsInfo(g);
		}
	}
}
}
