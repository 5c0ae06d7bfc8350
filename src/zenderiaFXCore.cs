/*
 * Builds particle forces from packed int and float arrays and moves a particle position by them,
 * with the offset worked out from the frame count in ap.frame. Create picks the concrete force
 * from the first int and lets Init read further values through the shared ii and fi cursors. It
 * then returns both arrays to their pools. Update must run before Apply, because the screw and
 * absorb forces keep the emitter position or target point that Update stores. Apply rewrites
 * ap.pos and may set ap.is_delete. ReleasePool returns a force to the pool of its own concrete
 * type.
 */
using UnityEngine;
using rhyme;

namespace rhyme
{
	public abstract class zenderiaFXParticleForceBase
	{
		/// <summary>
		/// Expects the int array as type, start frame, end frame, flags, and the float array as
		/// data x, y, z, followed by any values the subclass reads. If the type matches no case,
		/// the result is null, but the arrays are still released.
		/// </summary>
		public static zenderiaFXParticleForceBase Create( zenderiaMemReader r )
		{
			var ia = r.popIntArray();
			var fa = r.popFloatArray();
			int ii = 0;
			int fi = 0;
			zenderiaFXParticleForceBase ret = null;
			switch (( TYPE )ia[ ii++ ])
			{
			case TYPE.SPEED:
				ret = zenderiaTPool<zenderiaFXSpeedForce>.Get();
				break;
			case TYPE.ACCEL:
				ret = zenderiaTPool<zenderiaFXAccelForce>.Get();
				break;
			case TYPE.SHAKE:
				ret = zenderiaTPool<zenderiaFXShakeForce>.Get();
				break;
			case TYPE.SCREW:
				ret = zenderiaTPool<zenderiaFXScrewForce>.Get();
				break;
			case TYPE.ABSORB:
				ret = zenderiaTPool<zenderiaFXAbsorbForce>.Get();
				break;
			}
			if ( ret != null )
			{
				ret.Init( ia, fa, ref ii, ref fi );
			}
			// The lists are emptied before release so that a pooled list never carries old values,
			// and Release also nulls the local references.
			ia.Clear();
			zenderiaTPool<zenderiaList<int>>.Release( ref ia );
			fa.Clear();
			zenderiaTPool<zenderiaList<float>>.Release( ref fa );
			return ret;
		}
		/// <summary>
		/// Each zenderiaTPool&lt;T&gt; keeps its own static pool, so the object must go back
		/// through the pool of its exact class. A type that matches no branch is dropped rather
		/// than pooled.
		/// </summary>
		public static void ReleasePool( ref zenderiaFXParticleForceBase force )
		{
			if ( null == force )
			{
				return;
			}
			if ( force is zenderiaFXSpeedForce )
			{
				var f = force as zenderiaFXSpeedForce;
				zenderiaTPool<zenderiaFXSpeedForce>.Release( ref f );
			}
			else if ( force is zenderiaFXAccelForce )
			{
				var f = force as zenderiaFXAccelForce;
				zenderiaTPool<zenderiaFXAccelForce>.Release( ref f );
			}
			else if ( force is zenderiaFXShakeForce )
			{
				var f = force as zenderiaFXShakeForce;
				zenderiaTPool<zenderiaFXShakeForce>.Release( ref f );
			}
			else if ( force is zenderiaFXScrewForce )
			{
				var f = force as zenderiaFXScrewForce;
				zenderiaTPool<zenderiaFXScrewForce>.Release( ref f );
			}
			else if ( force is zenderiaFXAbsorbForce )
			{
				var f = force as zenderiaFXAbsorbForce;
				zenderiaTPool<zenderiaFXAbsorbForce>.Release( ref f );
			}
			force = null;
		}

		public float GetStartFrame()
		{
			return m_start_frame;
		}

		public float GetEndFrame()
		{
			return m_end_frame;
		}

		/// <summary>
		/// Only the bits in mask change. For example, m_flags 01 with flags 10 and mask 10 gives 01
		/// | 10 = 11.
		/// </summary>
		public void SetFlags( uint flags, uint mask )
		{
			m_flags = ( m_flags & ~mask ) | ( flags & mask );
		}

		public uint GetFlags()
		{
			return m_flags;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		protected virtual void Init( zenderiaList<int> ia, zenderiaList<float> fa, ref int ii, ref int fi )
		{
			m_start_frame = ia[ ii++ ];
			m_end_frame = ia[ ii++ ];
			m_flags = ( uint )( ia[ ii++ ] );
			m_data.x = fa[ fi++ ];
			m_data.y = fa[ fi++ ];
			m_data.z = fa[ fi++ ];
		}

		/// <summary>
		/// 計算前更新
		/// </summary>
		public virtual void Update( ref UpdateParam up )
		{
		}

		/// <summary>
		/// 計算
		/// </summary>
		public virtual void Apply( ApplyParam ap )
		{
			// Subclasses that call this first find m_param ready. With ENABLE_MTX set, m_data is
			// rotated by ap.mtx and then scaled per axis; otherwise it is used as stored.
			if (( m_flags & ( uint )FLAG.ENABLE_MTX ) != 0 )
			{
				ap.mtx.GetRotate( out m_param, ref m_data );
				m_param.x *= ap.scale.x;
				m_param.y *= ap.scale.y;
				m_param.z *= ap.scale.z;
			}
			else
			{
				m_param = m_data;
			}
		}

		public enum FLAG
		{
			ENABLE = ( 1 << 0 ),
			ENABLE_MTX = ( 1 << 1 ),
		}
		/// <summary>
		/// ApplyParam is a class, so the changes Apply makes to pos and is_delete reach the caller.
		/// Clear resets it when it is reused from its pool.
		/// </summary>
		public class ApplyParam
		{
			public Vector3 pos;
			public Vector3 base_pos;
			public zenderiaMatrix3x3 mtx;
			public Vector3 scale;
			public float frame;
			public bool is_delete;
			public void Clear()
			{
				pos = default( Vector3 );
				base_pos = default( Vector3 );
				mtx = default( zenderiaMatrix3x3 );
				scale = default( Vector3 );
				frame = 0;
				is_delete = false;
			}
		}
		public struct UpdateParam
		{
			public Vector3 pos;
			public Quaternion rot;
			public Vector3 scale;
			public Vector3 fx_pos;
		}
		private enum TYPE
		{
			SPEED = 0,
			ACCEL = 1,
			SHAKE = 2,
			SCREW = 3,
			ABSORB = 4,
			MAX_TYPE,
		}

		protected uint m_flags;
		protected float m_start_frame;
		protected float m_end_frame;
		protected Vector3 m_data;
		protected Vector3 m_param;
	};

	/// <summary>
	/// 速度の力
	/// </summary>
	public class zenderiaFXSpeedForce : zenderiaFXParticleForceBase
	{
		protected override void Init( zenderiaList<int> ia, zenderiaList<float> fa, ref int ii, ref int fi )
		{
			base.Init( ia, fa, ref ii, ref fi );
		}

		public override void Apply( ApplyParam ap )
		{
			base.Apply( ap );

			// Gives a constant velocity: pos += v * frame, so v (2,0,0) at frame 3 adds 6 to x.
			ap.pos.x += m_param.x * ap.frame;
			ap.pos.y += m_param.y * ap.frame;
			ap.pos.z += m_param.z * ap.frame;
		}
	}

	/// <summary>
	/// 加速度の力
	/// </summary>
	public class zenderiaFXAccelForce : zenderiaFXParticleForceBase
	{
		protected override void Init( zenderiaList<int> ia, zenderiaList<float> fa, ref int ii, ref int fi )
		{
			base.Init( ia, fa, ref ii, ref fi );
		}

		public override void Apply( ApplyParam ap )
		{
			base.Apply( ap );

			// The factor a = frame * (frame + 1) / 2 adds up per-frame velocity steps of 1, 2,
			// ..., frame. At frame 4, a = 2 * 5 = 10, so an accel of (1,0,0) adds 10 to x.
			float b = ap.frame * 0.5f;
			float a = b * ( ap.frame + 1 );
			ap.pos.x += m_param.x * a;
			ap.pos.y += m_param.y * a;
			ap.pos.z += m_param.z * a;
		}
	}

	public class zenderiaFXShakeForce : zenderiaFXParticleForceBase
	{
		protected override void Init( zenderiaList<int> ia, zenderiaList<float> fa, ref int ii, ref int fi )
		{
			base.Init( ia, fa, ref ii, ref fi );
			m_speed = fa[ fi++ ];
		}

		public override void Apply( ApplyParam ap )
		{
			base.Apply( ap );

			// Moves the particle back and forth along m_param, scaled by a sine of frame times
			// m_speed.
			float sin = zenderiaSinCos.Sin( ap.frame * m_speed );
			ap.pos.x += m_param.x * sin;
			ap.pos.y += m_param.y * sin;
			ap.pos.z += m_param.z * sin;
		}
		float m_speed;
	}

	public class zenderiaFXScrewForce : zenderiaFXParticleForceBase
	{
		protected override void Init( zenderiaList<int> ia, zenderiaList<float> fa, ref int ii, ref int fi )
		{
			base.Init( ia, fa, ref ii, ref fi );
			m_speed = fa[ fi++ ];
			m_accel = fa[ fi++ ];
			var m = default( zenderiaMatrix3x3 );
			// The three data values are passed as angles to build a rotation, and its forward
			// vector becomes the fixed screw axis.
			m.FromZXY( m_data.z, m_data.x, m_data.y );
			m.Forward( out m_axis );
		}

		public override void Update( ref UpdateParam up )
		{
			m_base_pos = up.pos;
		}

		public override void Apply( ApplyParam ap )
		{
			Vector3 base_pos;
			// With ENABLE_MTX, the axis follows ap.mtx and the pivot is the position from the last
			// Update. Otherwise the axis is used as built, and the pivot is the particle's own
			// base_pos.
			if (( m_flags & ( uint )FLAG.ENABLE_MTX ) != 0 )
			{
				ap.mtx.GetRotate( out m_param, ref m_axis );
				base_pos = m_base_pos;
			}
			else
			{
				m_param = m_axis;
				base_pos = ap.base_pos;
			}
			// The angle is speed * frame + accel * frame * (frame + 1) / 2. With speed 0.1, accel
			// 0.02 and frame 4, that is 0.4 + 0.2 = 0.6.
			float b = m_accel * ap.frame * 0.5f;
			float a = m_speed * ap.frame + b * ( ap.frame + 1 );
			Quaternion q;
			zenderiaUtil.QuaternionInit( out q, ref m_param, a );
			var p = new Vector3( ap.pos.x - base_pos.x, ap.pos.y - base_pos.y, ap.pos.z - base_pos.z );
			Vector3 r;
			zenderiaUtil.QuaternionRotate( out r, ref p, ref q );
			// The offset from the pivot is rotated, and only the change (rotated minus original)
			// is added, so the particle ends at pivot plus rotated offset.
			r -= p;
			ap.pos += r;
		}
		float m_speed;
		float m_accel;
		Vector3 m_axis;
		Vector3 m_base_pos;
	}

	public class zenderiaFXAbsorbForce : zenderiaFXParticleForceBase
	{
		protected override void Init( zenderiaList<int> ia, zenderiaList<float> fa, ref int ii, ref int fi )
		{
			base.Init( ia, fa, ref ii, ref fi );
			m_speed = fa[ fi++ ];
			m_accel = fa[ fi++ ];
		}

		public override void Update( ref UpdateParam up )
		{
			// Works out the world target point once per update. In ENABLE_MTX mode, speed and
			// accel are also multiplied by the mean scale, so scale (1,2,3) doubles both.
			m_param = up.rot * m_data;
			m_param.x *= up.scale.x;
			m_param.y *= up.scale.y;
			m_param.z *= up.scale.z;
			m_work_speed = m_speed;
			m_work_accel = m_accel;
			if (( m_flags & ( uint )FLAG.ENABLE_MTX ) != 0 )
			{
				m_param += up.pos;
				float average_scale = ( up.scale.x + up.scale.y + up.scale.z ) * 0.33333334f;
				m_work_speed *= average_scale;
				m_work_accel *= average_scale;
			}
			else
			{
				m_param += up.fx_pos;
			}
		}

		public override void Apply( ApplyParam ap )
		{
			var dir = m_param;
			dir -= ap.pos;
			float len = dir.sqrMagnitude;
			// A particle already at the target snaps onto it and is marked for deletion, which
			// also avoids dividing by a zero length.
			if ( len < Mathf.Epsilon )
			{
				ap.pos = m_param;
				ap.is_delete = true;
				return;
			}
			dir *= ( 1.0f / zenderiaUtil.Sqrt( len ) );
			float a = m_work_accel * ap.frame * 0.5f;
			float b = a * ( ap.frame + 1 );
			float c = m_work_speed;
			float x = dir.x * c;
			float y = dir.y * c;
			float z = dir.z * c;
			// The step runs toward the target with length speed * frame + accel * frame * (frame +
			// 1) / 2.
			var p = new Vector3( x * ap.frame + dir.x * b, y * ap.frame + dir.y * b, z * ap.frame + dir.z * b );
			// Both sides are squared lengths. At distance 5 (len 25) with speed 2, frame 3 and
			// accel 0, the step is 6 (36), so the particle snaps to the target and is deleted
			// instead of overshooting.
			if ( len < p.sqrMagnitude )
			{
				ap.pos = m_param;
				ap.is_delete = true;
				return;
			}
			ap.pos += p;
		}
		float m_speed;
		float m_accel;
		float m_work_speed;
		float m_work_accel;
	}
}
