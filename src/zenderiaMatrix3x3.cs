using UnityEngine;

namespace rhyme
{
	/// <summary>
	/// Mutable 3x3 rotation matrix. Column 0 is the image of +x, column 1 of +y, column 2 of +z.
	/// </summary>
	public struct zenderiaMatrix3x3
	{
		public float m00, m01, m02;
		public float m10, m11, m12;
		public float m20, m21, m22;

		public zenderiaMatrix3x3( ref Quaternion q )
		{
			m00 = m01 = m02 = m10 = m11 = m12 = m20 = m21 = m22 = 0;
			FromQuaternion( ref q );
		}

		/// <summary>
		/// The rotation that zenderiaUtil.QuaternionRotate applies with q.
		/// </summary>
		public void FromQuaternion( ref Quaternion q )
		{
			float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z;
			float xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
			float xw = q.x * q.w, yw = q.y * q.w, zw = q.z * q.w;
			m00 = 1 - 2 * ( yy + zz ); m01 = 2 * ( xy - zw ); m02 = 2 * ( xz + yw );
			m10 = 2 * ( xy + zw ); m11 = 1 - 2 * ( xx + zz ); m12 = 2 * ( yz - xw );
			m20 = 2 * ( xz - yw ); m21 = 2 * ( yz + xw ); m22 = 1 - 2 * ( xx + yy );
		}

		/// <summary>
		/// The matrix that zenderiaUtil.RotateZXY applies, with the same angle order and the same
		/// zenderiaSinCos: a, c, e are the sines and b, d, f the cosines of z, x, y.
		/// </summary>
		public void FromZXY( float z, float x, float y )
		{
			float a, b;
			zenderiaSinCos.Get( z, out a, out b );
			float c, d;
			zenderiaSinCos.Get( x, out c, out d );
			float e, f;
			zenderiaSinCos.Get( y, out e, out f );
			m00 = b * f + a * c * e; m01 = -a * f + b * c * e; m02 = d * e;
			m10 = a * d; m11 = b * d; m12 = -c;
			m20 = b * -e + a * c * f; m21 = -a * -e + b * c * f; m22 = d * f;
		}

		/// <summary>
		/// dst = matrix * src. src is read wholly first, so one variable may be passed as both.
		/// </summary>
		public void GetRotate( out Vector3 dst, ref Vector3 src )
		{
			float x = src.x, y = src.y, z = src.z;
			dst.x = m00 * x + m01 * y + m02 * z;
			dst.y = m10 * x + m11 * y + m12 * z;
			dst.z = m20 * x + m21 * y + m22 * z;
		}

		public void Up( out Vector3 v )
		{
			v.x = m01;
			v.y = m11;
			v.z = m21;
		}

		public void Forward( out Vector3 v )
		{
			v.x = m02;
			v.y = m12;
			v.z = m22;
		}
	}
}
