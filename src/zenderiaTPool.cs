/*
 * Keeps static pools of reusable objects, one per closed zenderiaTPool<T>. poolList is used as a
 * stack whose top is pos, and lentCount tracks objects handed out. Get pops from the top, or makes
 * a new object when the pool is empty or disabled. Release pushes the object back and clears the
 * caller's reference. zenderiaTListPool adds lookups that choose a pooled list by its capacity.
 * Static fields belong to the closed base type, so each empty subclass at the end shares state
 * with the zenderiaTPool<T> it derives from.
 */
using System;
using System.Text;
using UnityEngine;

namespace rhyme
{
	/// <summary>
	/// 型ごとのプールクラス
	/// </summary>
	public class zenderiaTPool<T> : zenderiaPoolBase where T : new()
	{
		/// <summary>
		/// プールが有効か
		/// </summary>
		public static bool enable = true;
		/// <summary>
		/// 呼ばれたときに確保しておく要素数
		/// </summary>
		public static int initCapacity = 32;
		/// <summary>
		/// プールするサイズの制限。0で制限なし
		/// </summary>
		public static int poolCountLimit = 0;

		/// <summary>
		/// プールの中身
		/// </summary>
		public static zenderiaList<T> poolList;
		/// <summary>
		/// 貸出し中の数
		/// </summary>
		public static int lentCount;
		/// <summary>
		/// poolListに格納されている要素数
		/// </summary>
		public static int pos;

		/// <summary>
		/// プール数
		/// </summary>
		public static int poolCount
		{
			get
			{
				// Counts idle pooled objects; lent ones are not included.
				return pos;
			}
		}

		/// <summary>
		/// プールリストの配列の長さ
		/// </summary>
		public static int poolCapacity
		{
			get
			{
				if ( poolList != null )
				{
					return poolList.Capacity;
				}
				return 0;
			}
		}

		/// <summary>
		/// プールを空にする
		/// </summary>
		public static void Clear()
		{
			// typeCount is lowered only if a pool existed, matching the raise in Release and
			// Precreate. Objects still lent out and lentCount are left as they are.
			if ( poolList != null )
			{
				typeCount--;
				pos = 0;
				poolList.Clear();
				poolList = null;
			}
		}

		/// <summary>
		/// 1つ取り出す
		/// </summary>
		public static T Get()
		{
			// Counted as lent even when a new object is created rather than taken from the pool.
			lentCount++;
			if ( null != poolList && pos > 0 && enable && enableAll )
			{
				pos--;
				var ret = poolList.buffer[ pos ];
				// The vacated slot is cleared so the pool no longer holds the lent object.
				poolList.buffer[ pos ] = default( T );
				return ret;
			}
			else
			{
				if ( default( T ) != null )//構造体の時はそのまま初期化されたものを返す
				{
					return default( T );
				}
				else//クラスのときはインスタンスを生成）
				{
					return new T();
				}
			}
		}

		/// <summary>
		/// 1つ取り出す（返却する値が引数で決まるものはこちら）
		/// </summary>
		public static void Get( ref T out_value )
		{
			// A reference that is already set is kept and is not counted as lent.
			if ( null != out_value )
			{
				return;
			}
			out_value = Get();
		}

		/// <summary>
		/// リストへ戻す
		/// </summary>
		public static void Release( ref T obj )
		{
			// A null object changes no count. When pooling is disabled, the object is dropped but
			// still counted as returned.
			if ( null != obj )
			{
				lentCount--;
				if ( enable && enableAll )
				{
					if ( null == poolList )
					{
						typeCount++;
						poolList = new zenderiaList<T>( initCapacity );
					}
					// When pos equals size, there is no cleared slot below size, so the item is
					// appended. Otherwise a slot emptied by Get is refilled.
					if ( pos == poolList.size )
					{
						// At the limit, the oldest entry at index 0 is removed first. With a limit
						// of 2 and pos 2, pos drops to 1 and then returns to 2 after Add.
						if ( 0 < poolCountLimit && poolCountLimit == pos )
						{
							poolList.RemoveAt( 0 );
							pos--;
						}
						poolList.Add( obj );
					}
					else
					{
						poolList.buffer[ pos ] = obj;
					}
					pos++;
				}
			}
			obj = default( T );
		}

		/// <summary>
		/// プールのサイズを確定していきなり作成しておく
		/// </summary>
		/// <param name="num"></param>
		public static void Precreate( int num )
		{
			// Fills the pool until pos reaches num, so with pos 3 and num 10 it creates 7 objects.
			// If pos is already at num or above, it creates nothing. lentCount and the enable
			// flags are not consulted.
			if ( null == poolList )
			{
				typeCount++;
				poolList = new zenderiaList<T>( num );
			}
			else
			{
				if ( poolList.Capacity < num )
				{
					poolList.Capacity = num;
				}
			}

			for ( int i = pos; i < num; i++ )
			{
				// Value types are stored as default values, and classes get a new instance.
				T temp = ( default( T ) != null ) ? default( T ) : new T();
				if ( pos == poolList.size )//要素数と最大長が同じ時
				{
					poolList.Add( temp );
				}
				else
				{
					poolList.buffer[ pos ] = temp;
				}
				pos++;
			}
		}
	}

	/// <summary>
	/// リスト系
	/// </summary>
	public class zenderiaTListPool<T> : zenderiaTPool<T> where T : zenderiaListBase, new()
	{
		/// <summary>
		/// 指定した長さ以上のものを1つ取り出す
		/// </summary>
		public static T Get( uint min_capacity, bool set_size )
		{
			return Get( ( int )min_capacity, set_size );
		}
		/// <summary>
		/// Best fit: with fewer than 128 idle lists, it takes the smallest capacity that is at
		/// least min_capacity. For capacities [16,64,32] and a minimum of 20, it picks index 2.
		/// With 128 or more, or no fit, it takes the top list and grows it.
		/// </summary>
		public static T Get( int min_capacity, bool set_size )
		{
			lentCount++;
			if ( null != poolList && pos > 0 && enable && enableAll )
			{
				int choice = -1;
				if ( pos < 128 )
				{
					int capacity = int.MaxValue;
					for ( int i = 0, n = pos; i < n; ++i )
					{
						var lt = poolList.buffer[ i ];
						int c = lt.Capacity;
						if ( c >= min_capacity && c < capacity )
						{
							capacity = c;
							choice = i;
						}
					}
				}
				--pos;
				T item;
				if ( -1 != choice )
				{
					item = poolList.buffer[ choice ];
					// Later entries shift down over the taken slot so idle lists stay contiguous
					// in [0,pos).
					if ( choice < pos )
					{
						Array.Copy( poolList.buffer, choice + 1, poolList.buffer, choice, pos - choice );
					}
				}
				else
				{
					item = poolList.buffer[ pos ];
					item.Capacity = min_capacity;
				}
				// After the shift, the top slot holds a duplicate or the taken item, so it is
				// cleared.
				poolList.buffer[ pos ] = default( T );
				if ( set_size )
				{
					// Sets the logical length only; the contents of the buffer are left as they
					// are.
					item.size = min_capacity;
				}
				return item;
			}
			else
			{
				var item = new T();
				item.Capacity = min_capacity;
				if ( set_size )
				{
					item.size = min_capacity;
				}
				return item;
			}
		}

		/// <summary>
		/// 1つ取り出す（返却する値が引数で決まるものはこちら）
		/// </summary>
		public static void Get( ref T out_value, uint min_capacity, bool set_size )
		{
			Get( ref out_value, ( int )min_capacity, set_size );
		}
		public static void Get( ref T out_value, int min_capacity, bool set_size )
		{
			// An existing list is grown to at least min_capacity, never shrunk, and is not counted
			// as lent.
			if ( null != out_value )
			{
				out_value.Capacity = min_capacity;
				if ( set_size )
				{
					out_value.size = min_capacity;
				}
				return;
			}
			out_value = Get( min_capacity, set_size );
		}


		/// <summary>
		/// 指定した長さと同じものを1つ取り出す
		/// </summary>
		public static T GetSame( int capacity, bool set_size )
		{
			// Needs an exact capacity match, takes the first one found, and scans every idle list
			// with no 128 cutoff. The block after the loop runs on a miss, or when the pool is
			// empty or disabled.
			lentCount++;
			if ( null != poolList && pos > 0 && enable && enableAll )
			{
				for ( int i = 0, n = pos; i < n; ++i )
				{
					var lt = poolList.buffer[ i ];
					int c = lt.Capacity;
					if ( c == capacity )
					{
						--pos;
						var item = poolList.buffer[ i ];
						if ( i < pos )
						{
							Array.Copy( poolList.buffer, i + 1, poolList.buffer, i, pos - i );
						}
						poolList.buffer[ pos ] = default( T );
						if ( set_size )
						{
							item.size = capacity;
						}
						return item;
					}
				}
			}
			{
				var item = new T();
				item.Capacity = capacity;
				if ( set_size )
				{
					item.size = capacity;
				}
				return item;
			}
		}

	}


	/// <summary>
	/// 明示的なクラスのプール作成
	/// </summary>
	public class zenderiaPool_zenderiaXorShift : zenderiaTPool<zenderiaXorShift>
	{
	}

	public class zenderiaPool_zenderiaFXParticle2_EmitParam : zenderiaTPool<zenderiaFXParticle2.EmitParam>
	{ }
	public class zenderiaPool_zenderiaFXParticle2_PtclWorkBlock : zenderiaTPool<zenderiaFXParticle2.PtclWorkBlock>
	{ }
	public class zenderiaPool_List_zenderiaFXParticle2_PtclWorkBlock : zenderiaTListPool<zenderiaList<zenderiaFXParticle2.PtclWorkBlock>>
	{ }
	public class zenderiaPool_zenderiaFXParticle2_PtclWork : zenderiaTPool<zenderiaFXParticle2.PtclWork>
	{ }
	public class zenderiaPool_zenderiaFX4KeyAnimValue_WorkAccess : zenderiaTPool<zenderiaFX4KeyAnimValue.WorkAccess>
	{ }
	public class zenderiaPool_zenderiaFXParticleForceBase_ApplyParam : zenderiaTPool<zenderiaFXParticleForceBase.ApplyParam>
	{ }
	public class zenderiaPool_zenderiaFXParticle2ChildPlug : zenderiaTPool<zenderiaFXParticle2ChildPlug>
	{ }
	public class zenderiaPool_zenderiaFXTrail_zenderiaFXTrailPoint : zenderiaTPool<zenderiaFXTrail.zenderiaFXTrailPoint>
	{ }
	public class zenderiaPool_List_zenderiaFXTrail_zenderiaFXTrailPoint : zenderiaTListPool<zenderiaList<zenderiaFXTrail.zenderiaFXTrailPoint>>
	{ }
	public class zenderiaPool_zenderiaFXTrail_zenderiaFXTrailParam : zenderiaTPool<zenderiaFXTrail.zenderiaFXTrailParam>
	{ }
	public class zenderiaPool_zenderiaFXMaterialCache_CacheData : zenderiaTPool<zenderiaFXMaterialCache.CacheData>
	{ }
	public class zenderiaPool_zenderiaFX4KeyAnimValue : zenderiaTPool<zenderiaFX4KeyAnimValue>
	{ }
	public class zenderiaPool_zenderiaFX4KeyAnimValue_Param : zenderiaTPool<zenderiaFX4KeyAnimValue.Param>
	{ }
	public class zenderiaPool_zenderiaMemReader : zenderiaTPool<zenderiaMemReader>
	{ }
	public class zenderiaPool_StringBuilder : zenderiaTPool<StringBuilder>
	{ }
	public class zenderiaPool_zenderiaList_string : zenderiaTListPool<zenderiaList<string>>
	{ }
	/// <summary>
	/// These statics live in zenderiaTPool&lt;zenderiaList&lt;float&gt;&gt;, the same pool that
	/// Create in the force code releases its float arrays to.
	/// </summary>
	public class zenderiaPool_zenderiaList_float : zenderiaTListPool<zenderiaList<float>>
	{ }
	public class zenderiaPool_zenderiaList_int : zenderiaTPool<zenderiaList<int>>
	{ }
	public class zenderiaPool_zenderiaFXWorkFixPos : zenderiaTPool<zenderiaFXWorkFixPos>
	{ }
	public class zenderiaPool_zenderiaFXWorkFixRot : zenderiaTPool<zenderiaFXWorkFixRot>
	{ }
	public class zenderiaPool_zenderiaFXWorkFixScale : zenderiaTPool<zenderiaFXWorkFixScale>
	{ }
	public class zenderiaPool_zenderiaFXWorkFixColor : zenderiaTPool<zenderiaFXWorkFixColor>
	{ }
	public class zenderiaPool_zenderiaFXWorkLinearPos : zenderiaTPool<zenderiaFXWorkLinearPos>
	{ }
	public class zenderiaPool_zenderiaFXWorkLinearRot : zenderiaTPool<zenderiaFXWorkLinearRot>
	{ }
	public class zenderiaPool_zenderiaFXWorkLinearScale : zenderiaTPool<zenderiaFXWorkLinearScale>
	{ }
	public class zenderiaPool_zenderiaFXWorkLinearColor : zenderiaTPool<zenderiaFXWorkLinearColor>
	{ }
	public class zenderiaPool_zenderiaList_zenderiaFXWork : zenderiaTListPool<zenderiaList<zenderiaFXWork>>
	{ }
	public class zenderiaPool_zenderiaFXSpeedForce : zenderiaTPool<zenderiaFXSpeedForce>
	{ }
	public class zenderiaPool_zenderiaFXAccelForce : zenderiaTPool<zenderiaFXAccelForce>
	{ }
	public class zenderiaPool_zenderiaFXShakeForce : zenderiaTPool<zenderiaFXShakeForce>
	{ }
	public class zenderiaPool_zenderiaFXScrewForce : zenderiaTPool<zenderiaFXScrewForce>
	{ }
	public class zenderiaPool_zenderiaFXAbsorbForce : zenderiaTPool<zenderiaFXAbsorbForce>
	{ }
	public class zenderiaPool_zenderiaList_zenderiaFXParticleForceBase : zenderiaTListPool<zenderiaList<zenderiaFXParticleForceBase>>
	{ }
	public class zenderiaPool_zenderiaFXSoundTrigger : zenderiaTPool<zenderiaFXSoundTrigger>
	{ }
	public class zenderiaPool_zenderiaList_zenderiaFXTrigger : zenderiaTListPool<zenderiaList<zenderiaFXTrigger>>
	{ }
	public class zenderiaPool_zenderiaFXPlug : zenderiaTPool<zenderiaFXPlug>
	{ }
	public class zenderiaPool_zenderiaList_zenderiaFXPlug : zenderiaTListPool<zenderiaList<zenderiaFXPlug>>
	{ }
	public class zenderiaPool_zenderiaList_Vector2 : zenderiaTListPool<zenderiaList<Vector2>>
	{ }
	public class zenderiaPool_zenderiaList_Vector3 : zenderiaTListPool<zenderiaList<Vector3>>
	{ }
	public class zenderiaPool_zenderiaList_Color : zenderiaTListPool<zenderiaList<Color>>
	{ }
	/// <summary>
	/// This pool and zenderiaPool_zenderiaList_int share the statics of
	/// zenderiaTPool&lt;zenderiaList&lt;int&gt;&gt;, which also takes the int arrays released by
	/// force Create.
	/// </summary>
	public class zenderiaPool_zenderiaList_Tri_int : zenderiaTListPool<zenderiaList<int>>
	{ }
	public class zenderiaPool_zenderiaFXSoundInfo : zenderiaTPool<zenderiaFXSoundInfo>
	{ }
	public class zenderiaPool_zenderiaList_zenderiaFXSoundInfo : zenderiaTPool<zenderiaList<zenderiaFXSoundInfo>>
	{ }
	public class zenderiaPool_zenderiaFXParticle2 : zenderiaTPool<zenderiaFXParticle2>
	{ }
	public class zenderiaPool_zenderiaFXSprite : zenderiaTPool<zenderiaFXSprite>
	{ }
	public class zenderiaPool_zenderiaFXTrail : zenderiaTPool<zenderiaFXTrail>
	{ }
	public class zenderiaPool_zenderiaList_zenderiaFXObject : zenderiaTListPool<zenderiaList<zenderiaFXObject>>
	{ }
	public class zenderiaPool_zenderiaFXParticle2ChildWork : zenderiaTPool<zenderiaFXParticle2ChildWork>
	{ }
	public class zenderiaPool_zenderiaFXParticle2ChildParam : zenderiaTPool<zenderiaFXParticle2ChildParam>
	{ }
	public class zenderiaPool_zenderiaList_zenderiaFXObjectBase : zenderiaTListPool<zenderiaList<zenderiaFXObjectBase>>
	{ }
	public class zenderiaPool_zenderiaFXParticle2_Param : zenderiaTPool<zenderiaFXParticle2.Param>
	{ }
}
