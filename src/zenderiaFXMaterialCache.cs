/*
 * Keeps materials in a list searched linearly by key string or by material reference, with a count
 * of users per entry. An entry starts at 1 when added, TryGetValue with add_ref adds one per extra
 * user, and Release subtracts one and destroys the material at 0; Clear destroys every material
 * regardless of count. Entry objects come from zenderiaTPool and go back to it.
 */
using UnityEngine;

namespace rhyme
{
public class zenderiaFXMaterialCache
{
	public class CacheData
	{
		public string		name;
		public Material		material;
        //! @brief Cache内のマテリアルを使用しているオブジェクトの総数
        public int          ref_count = 1;
		
		public void Clear()
		{
			name		= null;
			material	= null;
            // Reset to 1, not 0, so an entry taken from the pool already counts the caller that
            // adds it.
            ref_count   = 1;
		}
	}
	
	public void Add(ref string name, Material material)
	{
		CacheData	data = Find(ref name);
		if (data != null) {
			// On a duplicate key the stored material is replaced and counted anew for the caller
			// that made it; the old one is neither destroyed nor counted down.
			data.material = material;
			data.ref_count = 1;
			return;
		}
		data = zenderiaTPool<CacheData>.Get();
		data.name		= name;
		data.material	= material;
		m_list.Add(data);
	}
	public CacheData Find(ref string name)
	{
		for (int i = 0, n = m_list.size; i < n; i++) {
			CacheData data = m_list.buffer[i];
			if (data.name == name) return data;
		}
		return null;
	}
	public CacheData Find(Material material)
	{
		for (int i = 0, n = m_list.size; i < n; i++) {
			CacheData data = m_list.buffer[i];
			if (data.material == material) return data;
		}
		return null;
	}
	
	public bool TryGetValue(ref string name, out Material material)
	{
		return TryGetValue(ref name, out material, false);
	}
	public bool TryGetValue(ref string name, out Material material, bool add_ref)
	{
		CacheData data = Find(ref name);
		if (data == null) {
			material = null;
			return false;
		}
		if (add_ref) data.ref_count++;
		material = data.material;
		return true;
	}
	
	/// <summary>
	/// Drops the entry without destroying its material, so the material stays alive outside the
	/// cache.
	/// </summary>
	public void Remove(ref string name)
	{
		CacheData	data = Find(ref name);
		if (data == null) return;
		
		m_list.Remove(data);
		
		data.Clear();
		zenderiaTPool<CacheData>.Release(ref data);
	}

    public void Release(Material material)
    {
        if (material == null)  return;
        
        CacheData data = Find(material);
        if (data == null) {
            // キャッシュ管理下になかったので直接削除.
            GameObject.Destroy(material);
            return;
        }

        data.ref_count--;
		// Example: added (1), two hits with add_ref (3), then three Release calls reach 0, and
		// only the third destroys the material.
		if (data.ref_count <= 0) {
		    // 参照オブジェクトがないので削除.
            GameObject.Destroy(material);
    		m_list.Remove(data);
                  
            data.Clear();
            zenderiaTPool<CacheData>.Release(ref data);
        }
    }
	
	public void Clear()
	{
		for (int i = 0, n = m_list.size; i < n; i++) {
			CacheData data = m_list.buffer[i];
			
			if (data.material != null) {
				GameObject.Destroy(data.material);
			}
			
			data.Clear();
			zenderiaTPool<CacheData>.Release(ref data);
			// The slot is nulled so the list buffer keeps no reference to entries already back in
			// the pool.
			m_list.buffer[i] = null;
		}
		m_list.Clear();
	}

	zenderiaList<CacheData>	m_list = new zenderiaList<CacheData>();
}
}
 // rhyme
