/*
 * Sets a fixed position, rotation, scale or colour on a plug once, from pooled value lists. For
 * position, rotation and scale each component may be shifted by a random offset drawn from
 * plug.rand using the matching range entry.
 */
using UnityEngine;
using Array = System.Array;

namespace rhyme
{
	public class zenderiaFXWorkFixPos : zenderiaFXWork
	{
		private Vector3 m_value = new Vector3();

		public override void Init(zenderiaFXPlug plug)
		{
			// Values 0, 1 and 2 are x, y and z, and each adds GetFloatSymmetry of the range at the
			// same index when ranges are present.
			if(m_rands == null) m_value.Set(
				m_values[0],
				m_values[1],
				m_values[2]);
			else m_value.Set(
				m_values[0] + plug.rand.GetFloatSymmetry(m_rands[0]),
				m_values[1] + plug.rand.GetFloatSymmetry(m_rands[1]),
				m_values[2] + plug.rand.GetFloatSymmetry(m_rands[2]));
			plug.transform.localPosition = m_value;
		}
	}
	public class zenderiaFXWorkFixRot : zenderiaFXWork
	{
		private Quaternion m_value = new Quaternion();

		public override void Init(zenderiaFXPlug plug)
		{
			// Values are stored x, y, z but passed to QuaternionZXY as z, x, y, and each random
			// offset uses the range of its own axis.
			if(m_rands == null) zenderiaUtil.QuaternionZXY(out m_value, m_values[2], m_values[0], m_values[1]);
			else zenderiaUtil.QuaternionZXY(out m_value,
				m_values[2] + plug.rand.GetFloatSymmetry(m_rands[2]),
				m_values[0] + plug.rand.GetFloatSymmetry(m_rands[0]),
				m_values[1] + plug.rand.GetFloatSymmetry(m_rands[1]));
			// Rotation goes through the plug rather than straight to the transform.
			plug.SetWorkRot(ref m_value);
		}
	}
	public class zenderiaFXWorkFixScale : zenderiaFXWork
	{
		private Vector3 m_value = new Vector3();

		public override void Init(zenderiaFXPlug plug)
		{
			if(m_rands == null) m_value.Set(
				m_values[0],
				m_values[1],
				m_values[2]);
			else m_value.Set(
				m_values[0] + plug.rand.GetFloatSymmetry(m_rands[0]),
				m_values[1] + plug.rand.GetFloatSymmetry(m_rands[1]),
				m_values[2] + plug.rand.GetFloatSymmetry(m_rands[2]));
			plug.transform.localScale = m_value;
		}
	}
	public class zenderiaFXWorkFixColor : zenderiaFXWork
	{
		private Color m_value = new Color();

		/// <summary>
		/// Colour is applied in InitDown rather than Init, reads four values r, g, b, a, and
		/// ignores any random ranges.
		/// </summary>
		public override void InitDown(zenderiaFXPlug plug)
		{
			m_value.r = m_values[0];
			m_value.g = m_values[1];
			m_value.b = m_values[2];
			m_value.a = m_values[3];
			plug.color = m_value;
		}
	}
}
