/*
 * Interpolates position, rotation, scale or colour over an effect ratio from keyframes. m_ratios
 * holds one time per key, and the value lists hold three floats per key, or four for colour. Init
 * builds m_keys, either by sharing m_values or, when random ranges are set, by filling a pooled
 * copy with each component offset once. Update then samples m_keys at the ratio and applies the
 * result to the plug, so SetParam with ratios must come before Init, and Init before Update.
 */
using UnityEngine;
using Array = System.Array;

namespace rhyme
{
	public abstract class zenderiaFXWorkLinear : zenderiaFXWork
	{
		protected zenderiaList<float> m_ratios;
		protected zenderiaList<float> m_keys;

		public override void SetParam(zenderiaList<float> ratios, zenderiaList<float> values, zenderiaList<float> rands)
		{
			SetParam(values, rands);
			m_ratios = ratios;
		}
		public override void Clear()
		{
			// m_keys may be the very list in m_values; only a separate copy is released here,
			// otherwise the reference is just dropped so base.Clear releases the shared list once.
			if(m_keys != null)
			if(m_keys != m_values)
			{
				m_keys.Clear();
				zenderiaTPool<zenderiaList<float>>.Release(ref m_keys);
			}
			else m_keys = null;

			if(m_ratios != null)
			{
				m_ratios.Clear();
				zenderiaTPool<zenderiaList<float>>.Release(ref m_ratios);
			}
			base.Clear();
		}

		/// <summary>
		/// Clamps to the first or last key outside the ratio range and otherwise blends linearly
		/// between the two keys around ratio.
		/// </summary>
		protected void GetValue3(out float x, out float y, out float z, float ratio)
		{
			if(ratio <= m_ratios[0])
			{
				x = m_keys[0];
				y = m_keys[1];
				z = m_keys[2];
				return;
			}
			int n1 = m_ratios.size;
			// The last key's offset is taken from m_values.size, which equals the m_keys count
			// because Init copies one float per value.
			int n2 = m_values.size;
			if(ratio >= m_ratios[n1 - 1])
			{
				x = m_keys[n2 - 3];
				y = m_keys[n2 - 2];
				z = m_keys[n2 - 1];
				return;
			}
			n1--;
			int i = 0;
			// With ratios ascending, the clamps above leave ratio inside some segment m_ratios[i]
			// to m_ratios[i + 1].
			for(; i < n1; ++i)
			{
				if(ratio >= m_ratios[i] && ratio < m_ratios[i + 1])
					break;
			}
			// For ratios 0, 0.5, 1 and ratio 0.75, i is 1 and the local t is (0.75 - 0.5) / 0.5 =
			// 0.5; i * 3 = 3 then points at key 1's x, blended with key 2 at index 6.
			ratio = (ratio - m_ratios[i]) / (m_ratios[i + 1] - m_ratios[i]);
			i *= 3;
			x = (m_keys[i + 3] - m_keys[i]) * ratio + m_keys[i];
			y = (m_keys[i + 4] - m_keys[i + 1]) * ratio + m_keys[i + 1];
			z = (m_keys[i + 5] - m_keys[i + 2]) * ratio + m_keys[i + 2];
		}
		protected void GetValue4(out float x, out float y, out float z, out float w, float ratio)
		{
			if(ratio <= m_ratios[0])
			{
				x = m_keys[0];
				y = m_keys[1];
				z = m_keys[2];
				w = m_keys[3];
				return;
			}
			int n1 = m_ratios.size;
			int n2 = m_values.size;
			if(ratio >= m_ratios[n1 - 1])
			{
				x = m_keys[n2 - 4];
				y = m_keys[n2 - 3];
				z = m_keys[n2 - 2];
				w = m_keys[n2 - 1];
				return;
			}
			n1--;
			int i = 0;
			for(; i < n1; ++i)
			{
				if(ratio >= m_ratios[i] && ratio < m_ratios[i + 1])
					break;
			}
			ratio = (ratio - m_ratios[i]) / (m_ratios[i + 1] - m_ratios[i]);
			// Four floats per key, so the key offset is i * 4.
			i <<= 2;
			x = (m_keys[i + 4] - m_keys[i]) * ratio + m_keys[i];
			y = (m_keys[i + 5] - m_keys[i + 1]) * ratio + m_keys[i + 1];
			z = (m_keys[i + 6] - m_keys[i + 2]) * ratio + m_keys[i + 2];
			w = (m_keys[i + 7] - m_keys[i + 3]) * ratio + m_keys[i + 3];
		}

		public override void Init(zenderiaFXPlug plug)
		{
			if(m_values != null)
			{
				if(m_rands == null)
				{
					// Without random ranges m_keys shares m_values and no copy is made.
					m_keys = m_values;
					return;
				}

				int n = m_values.size;
				// A list kept from an earlier Init is cleared and reused, so every Init draws
				// fresh random offsets.
				if(m_keys == null)
					zenderiaTPool<zenderiaList<float>>.Get(ref m_keys);
				else m_keys.Clear();

				// Steps one key of three floats at a time, reading m_rands at the same index as
				// m_values.
				for(int i = 0; i < n; i += 3)
				{
					m_keys.Add(m_values[i] + plug.rand.GetFloatSymmetry(m_rands[i]));
					m_keys.Add(m_values[i + 1] + plug.rand.GetFloatSymmetry(m_rands[i + 1]));
					m_keys.Add(m_values[i + 2] + plug.rand.GetFloatSymmetry(m_rands[i + 2]));
				}
			}
		}
	}
	public class zenderiaFXWorkLinearPos : zenderiaFXWorkLinear
	{
		private Vector3 m_value = new Vector3();
		public override void Update(zenderiaFXPlug plug, float ratio)
		{
			GetValue3(out m_value.x, out m_value.y, out m_value.z, ratio);
			plug.transform.localPosition = m_value;
		}
	}
	public class zenderiaFXWorkLinearRot : zenderiaFXWorkLinear
	{
		private Vector3 m_value_v = new Vector3();
		private Quaternion m_value_q = new Quaternion();

		public override void Update(zenderiaFXPlug plug, float ratio)
		{
			GetValue3(out m_value_v.x, out m_value_v.y, out m_value_v.z, ratio);
			zenderiaUtil.QuaternionZXY(out m_value_q, m_value_v.z, m_value_v.x, m_value_v.y);
			plug.SetWorkRot(ref m_value_q);
		}
	}
	public class zenderiaFXWorkLinearScale : zenderiaFXWorkLinear
	{
		private Vector3 m_value = new Vector3();
		public override void Update(zenderiaFXPlug plug, float ratio)
		{
			GetValue3(out m_value.x, out m_value.y, out m_value.z, ratio);
			plug.transform.localScale = m_value;
		}
	}
	public class zenderiaFXWorkLinearColor : zenderiaFXWorkLinear
	{
		private Color m_value = new Color();

		/// <summary>
		/// Colour uses m_values directly, so its four-float keys never get random offsets or pass
		/// through the three-step copy loop.
		/// </summary>
		public override void Init(zenderiaFXPlug plug)
		{
			m_keys = m_values;
		}
		public override void Update(zenderiaFXPlug plug, float ratio)
		{
			GetValue4(out m_value.r, out m_value.g, out m_value.b, out m_value.a, ratio);
			plug.color = m_value;
		}
	}
}
