using main;

namespace battle
{
	/// <summary>A projectile: flies in an arc towards its target's x and hits it there, or
	/// falls to the ground when untargeted.</summary>
	public class Flight
	{
		public const float GRAVITY = 0.5f;

		public int modelId_;
		public float x_;
		public float z_;
		public float h_;
		/// <summary>Position a frame ago, for the motion trail.</summary>
		public float qx_;
		public float qz_;
		public float qh_;
		public float vh_;
		public int toDir_;
		public int mode_;
		public int frame_;
		public Fighter target_;
		private readonly Fighter shooter_;
		private readonly int offense_;
		private readonly bool critical_;
		private readonly float speed_;

		public Flight(Fighter shooter, int model, float x, float y, float h, int toDir, Fighter target, int offense, bool critical, float speed)
		{
			shooter_ = shooter;
			modelId_ = model;
			qx_ = x_ = x;
			qz_ = z_ = y;
			qh_ = h_ = h;
			toDir_ = toDir;
			target_ = target;
			offense_ = offense;
			critical_ = critical;
			speed_ = speed;
			// Rises and falls back to its height over the flight to the target.
			float frames = target == null ? 1 : System.Math.Abs(target.x_ - x) / speed;
			vh_ = GRAVITY * frames / 2;
		}

		/// <summary>One frame; false once the projectile has landed.</summary>
		public bool Update()
		{
			qx_ = x_;
			qz_ = z_;
			qh_ = h_;
			frame_++;
			x_ += toDir_ == 1 ? speed_ : -speed_;
			h_ += vh_;
			vh_ -= GRAVITY;
			if (target_ != null && (toDir_ == 1 ? x_ >= target_.x_ : x_ <= target_.x_))
			{
				if (target_.hp_ > 0)
				{
					shooter_.Hit(target_, offense_, critical_);
				}
				shooter_.form_.AddEffectExplosion((int)x_, (int)(-z_ - h_), (int)(-z_ + 1) * 100, 0);
				target_ = null;
				return false;
			}
			return h_ > 0 || target_ != null;
		}
	}
}
