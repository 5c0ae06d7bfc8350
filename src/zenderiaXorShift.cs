namespace rhyme
{
	/// <summary>
	/// Pooled xorshift128 random generator. A new generator, and one after Reset, starts from the
	/// same fixed state.
	/// </summary>
	public class zenderiaXorShift
	{
		private uint m_x;
		private uint m_y;
		private uint m_z;
		private uint m_w;

		public zenderiaXorShift()
		{
			Reset();
		}

		public void Reset()
		{
			m_x = 123456789;
			m_y = 362436069;
			m_z = 521288629;
			m_w = 88675123;
		}

		/// <summary>
		/// Each state word is spread from the one before, and the added 1 to 4 keep seed 0 from
		/// giving the all-zero state that xorshift never leaves.
		/// </summary>
		public void SetSeed( uint seed )
		{
			m_x = 1812433253u * ( seed ^ ( seed >> 30 ) ) + 1;
			m_y = 1812433253u * ( m_x ^ ( m_x >> 30 ) ) + 2;
			m_z = 1812433253u * ( m_y ^ ( m_y >> 30 ) ) + 3;
			m_w = 1812433253u * ( m_z ^ ( m_z >> 30 ) ) + 4;
		}

		public uint GetUIntMax()
		{
			uint t = m_x ^ ( m_x << 11 );
			m_x = m_y;
			m_y = m_z;
			m_z = m_w;
			m_w = ( m_w ^ ( m_w >> 19 ) ) ^ ( t ^ ( t >> 8 ) );
			return m_w;
		}

		// 0 to n-1
		public uint GetUInt( uint n )
		{
			if( n == 0 )
			{
				return 0;
			}
			return GetUIntMax() % n;
		}

		// 0 to 1, both ends included
		public float GetFloat()
		{
			return ( GetUIntMax() >> 8 ) * ( 1.0f / 16777215.0f );
		}

		public float GetFloat( float f )
		{
			return GetFloat() * f;
		}

		// -1 to 1
		public float GetFloatSymmetry()
		{
			return GetFloat() * 2.0f - 1.0f;
		}

		public float GetFloatSymmetry( float f )
		{
			return GetFloatSymmetry() * f;
		}
	}
}
