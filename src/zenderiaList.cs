/*
 * Growable array list whose backing buffer and size are public, with items kept contiguous in
 * buffer[0..size). Add starts with 32 slots and doubles when full. Capacity only grows, and
 * removal shifts later items down. zenderiaListBase exposes Capacity and size without a type
 * argument, so the list pools can choose and resize lists.
 */
using System;
namespace rhyme
{
	public abstract class zenderiaListBase
	{
		public virtual int Capacity
		{
			get { return 0; }
			set { } 
		}
		public int size;
	}
	/// <summary>
	/// リストクラス（リスト自体をプールできるTListPoolではこれを使用）
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class zenderiaList<T> : zenderiaListBase
	{
		public zenderiaList()
		{
		}

		/// <summary>
		/// A capacity of zero or less leaves buffer null until Add or a Capacity set allocates it.
		/// </summary>
		public zenderiaList( int capacity )
		{
			if ( capacity > 0 )
			{
				buffer = new T[ capacity ];
			}
		}

		public override int Capacity
		{
			get
			{
				if ( buffer == null )
				{
					return 0;
				}
				else
				{
					return buffer.Length;
				}
			}
			set
			{
				// Never shrinks: a value of zero or less, or one no larger than the current
				// length, changes nothing. A grown buffer keeps the existing items.
				if ( value > 0 )
				{
					if ( buffer == null )
					{
						buffer = new T[ value ];
					}
					else
					{
						if ( buffer.Length < value )
						{
							var tmp = new T[ value ];
							System.Array.Copy( buffer, tmp, buffer.Length );
							buffer = tmp;
						}
					}
				}
			}
		}

		/// <summary>
		/// 添え字で要素を取得
		/// </summary>
		public T this[ int i ]
		{
			// Reads buffer directly, so the bound checked is the array length, not size.
			get { return buffer[ i ]; }
		}

		/// <summary>
		/// 要素を追加
		/// </summary>
		/// <param name="item"></param>
		public void Add( T item )
		{
			if ( null == buffer )
			{
				buffer = new T[ 32 ];
			}
			else if ( buffer.Length == size )
			{
				// The buffer doubles when full, so a full 32-slot buffer becomes 64.
				var tmp = new T[ size << 1 ];
				System.Array.Copy( buffer, tmp, buffer.Length );
				buffer = tmp;
			}
			buffer[ size++ ] = item;
		}

		/// <summary>
		/// 要素を削除
		/// </summary>
		/// <param name="item"></param>
		public void Remove( T item )
		{
			if ( 0 == size )
			{
				return;
			}
			// If the item is not found, IndexOf gives -1, which RemoveAt then ignores.
			int i = System.Array.IndexOf( buffer, item );
			RemoveAt( i );
		}

		/// <summary>
		/// 特定の位置の要素を削除
		/// </summary>
		/// <param name="index"></param>
		public void RemoveAt( int index )
		{
			// Casting to uint turns a negative index into a huge value, so one compare rejects
			// both negative indexes and those at or past size.
			if ( ( uint )index >= ( uint )size )
			{
				return;
			}
			--size;
			if ( index < size )
			{
				System.Array.Copy( buffer, index + 1, buffer, index, size - index );
			}
			// The slot that falls off the end is reset so the list holds no stale reference.
			buffer[ size ] = default( T );
		}

		/// <summary>
		/// 全部消す
		/// </summary>
		public void Clear()
		{
			if ( buffer != null )
			{
				if ( buffer.Length > 0 )
				{
					// The array is kept so its capacity can be reused, and every slot is zeroed.
					System.Array.Clear( buffer, 0, buffer.Length );
				}
			}
			size = 0;
		}

		/// <summary>
		/// 最後の要素を返す
		/// </summary>
		public T Last()
		{
			if ( buffer == null || size == 0 )
			{
				return default( T );
			}
			return buffer[ size - 1 ];
		}

		public T[] buffer;
	}
}
