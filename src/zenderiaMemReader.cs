using System.Text;

namespace rhyme
{
	/// <summary>
	/// Pooled little-endian reader of effect data. Every pop moves the cursor past what it read.
	/// </summary>
	public class zenderiaMemReader
	{
		private byte[] m_data = null;
		private int m_cur = 0;

		public zenderiaMemReader()
		{
		}

		public void SetData( byte[] data )
		{
			m_data = data;
			m_cur = 0;
		}

		public void Clear()
		{
			m_data = null;
			m_cur = 0;
		}

		public int GetCur()
		{
			return m_cur;
		}

		public void SetCur( int pos )
		{
			m_cur = pos;
		}

		public void Skip( int n )
		{
			m_cur += n;
		}

		public bool IsEnd()
		{
			return m_data == null || m_cur >= m_data.Length;
		}

		public byte popByte()
		{
			return m_data[m_cur++];
		}

		public ushort popUShort()
		{
			ushort v = (ushort)( m_data[m_cur] | ( m_data[m_cur + 1] << 8 ) );
			m_cur += 2;
			return v;
		}

		public uint popUInt()
		{
			uint v = (uint)( m_data[m_cur] | ( m_data[m_cur + 1] << 8 ) | ( m_data[m_cur + 2] << 16 ) | ( m_data[m_cur + 3] << 24 ) );
			m_cur += 4;
			return v;
		}

		public int popInt()
		{
			return (int)popUInt();
		}

		public float popFloat()
		{
			return zenderiaBitKeep.conv( popUInt() );
		}

		/// <summary>
		/// UTF-8 text up to a 0 byte; the cursor moves past the 0.
		/// </summary>
		public string popString()
		{
			int end = System.Array.IndexOf( m_data, (byte)0, m_cur );
			if( end < 0 )
			{
				end = m_data.Length;
			}
			string str = Encoding.UTF8.GetString( m_data, m_cur, end - m_cur );
			m_cur = end + 1;
			return str;
		}

		public void popString( StringBuilder sb )
		{
			sb.Append( popString() );
		}

		/// <summary>
		/// The list comes from its pool with size count; the caller gives it back to
		/// zenderiaTPool&lt;zenderiaList&lt;float&gt;&gt;.
		/// </summary>
		public zenderiaList<float> popFloatArray( uint count )
		{
			zenderiaList<float> list = zenderiaTListPool<zenderiaList<float>>.Get( count, true );
			for( int i = 0; i < (int)count; i++ )
			{
				list.buffer[i] = popFloat();
			}
			return list;
		}

		public zenderiaList<float> popFloatArray()
		{
			return popFloatArray( popUInt() );
		}

		public zenderiaList<int> popIntArray()
		{
			uint count = popUInt();
			zenderiaList<int> list = zenderiaTListPool<zenderiaList<int>>.Get( count, true );
			for( int i = 0; i < (int)count; i++ )
			{
				list.buffer[i] = popInt();
			}
			return list;
		}
	}
}
