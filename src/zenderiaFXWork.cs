/*
 * Base type for effect steps that hold pooled float lists of parameter values and optional random
 * ranges and apply them to a zenderiaFXPlug. SetParam hands the lists to the work, and Clear
 * empties them and returns them to the list pool. ReleasePool clears a work, returns it to the
 * pool of its concrete type and nulls the caller's reference. Derived classes override InitDown,
 * Init and Update, which do nothing here.
 */
using UnityEngine;
using Array = System.Array;

namespace rhyme
{
	public abstract class zenderiaFXWork
	{
		protected zenderiaList<float> m_values;
		/// <summary>
		/// Per-component random ranges matching m_values index by index; null means values are used
		/// as given.
		/// </summary>
		protected zenderiaList<float> m_rands;

		public void SetParam(zenderiaList<float> values, zenderiaList<float> rands)
		{
			m_values = values;
			m_rands = rands;
		}
		/// <summary>
		/// Only keyframed works override this to also take per-key ratios; here it ignores all
		/// three lists.
		/// </summary>
		public virtual void SetParam(zenderiaList<float> ratios, zenderiaList<float> values, zenderiaList<float> rands) {}

		public virtual void Clear()
		{
			if(m_values != null)
			{
				m_values.Clear();
				// Release is passed the field by ref, so it presumably comes back null and a
				// second Clear skips it.
				zenderiaTPool<zenderiaList<float>>.Release(ref m_values);
			}
			if(m_rands != null)
			{
				m_rands.Clear();
				zenderiaTPool<zenderiaList<float>>.Release(ref m_rands);
			}
		}
		public virtual void InitDown(zenderiaFXPlug plug){}
		public virtual void Init(zenderiaFXPlug plug){}
		public virtual void Update(zenderiaFXPlug plug, float ratio){}

		/// <summary>
		/// Each listed concrete type goes back to its own pool; any other subclass is only cleared
		/// and then dropped.
		/// </summary>
		public static void ReleasePool(ref zenderiaFXWork work)
		{
			if(work == null) return;
			work.Clear();
			if(work is zenderiaFXWorkFixPos)
			{
				zenderiaFXWorkFixPos tmp = work as zenderiaFXWorkFixPos;
				zenderiaTPool<zenderiaFXWorkFixPos>.Release(ref tmp);
			}
			else if(work is zenderiaFXWorkFixRot)
			{
				zenderiaFXWorkFixRot tmp = work as zenderiaFXWorkFixRot;
				zenderiaTPool<zenderiaFXWorkFixRot>.Release(ref tmp);
			}
			else if(work is zenderiaFXWorkFixScale)
			{
				zenderiaFXWorkFixScale tmp = work as zenderiaFXWorkFixScale;
				zenderiaTPool<zenderiaFXWorkFixScale>.Release(ref tmp);
			}
			else if(work is zenderiaFXWorkFixColor)
			{
				zenderiaFXWorkFixColor tmp = work as zenderiaFXWorkFixColor;
				zenderiaTPool<zenderiaFXWorkFixColor>.Release(ref tmp);
			}
			else if(work is zenderiaFXWorkLinearPos)
			{
				zenderiaFXWorkLinearPos tmp = work as zenderiaFXWorkLinearPos;
				zenderiaTPool<zenderiaFXWorkLinearPos>.Release(ref tmp);
			}
			else if(work is zenderiaFXWorkLinearRot)
			{
				zenderiaFXWorkLinearRot tmp = work as zenderiaFXWorkLinearRot;
				zenderiaTPool<zenderiaFXWorkLinearRot>.Release(ref tmp);
			}
			else if(work is zenderiaFXWorkLinearScale)
			{
				zenderiaFXWorkLinearScale tmp = work as zenderiaFXWorkLinearScale;
				zenderiaTPool<zenderiaFXWorkLinearScale>.Release(ref tmp);
			}
			else if(work is zenderiaFXWorkLinearColor)
			{
				zenderiaFXWorkLinearColor tmp = work as zenderiaFXWorkLinearColor;
				zenderiaTPool<zenderiaFXWorkLinearColor>.Release(ref tmp);
			}
			// Nulling through ref stops the caller from reusing a work that is now pooled.
			work = null;
		}
	}
}
