/*
 * Base types for pooled effect objects that each draw a batch of camera-space quads through one
 * dynamic mesh. The plain base class only supplies empty virtual hooks, and its OnDestroy funnels
 * into ReleasePools. The derived abstract class holds the mesh, material and vertex buffers
 * borrowed from list pools. CreateMesh sizes them, ExtendMesh grows them, SetLastUsePolyIdx
 * collapses unused quads, and ReleasePools or OnDestroy hand everything back. Static camera fields
 * are filled by SetCamInfo and shared by every object of this kind.
 */
using UnityEngine;
using System.Collections.Generic;

namespace rhyme
{
	public class zenderiaFXObjectBase
	{
		/// <summary>
		/// Shared do-nothing instance of the base class; every hook on it returns null, false or
		/// nothing.
		/// </summary>
		protected static zenderiaFXObjectBase INVALID = new zenderiaFXObjectBase();

		// ----

		public virtual void CSI( int num ) { }
		public virtual void CSU() { }
		public virtual void CSA() { }

		/// <summary>
		/// Routes destruction through the virtual ReleasePools, so a subclass's own cleanup runs
		/// here too.
		/// </summary>
		public virtual void OnDestroy() { this.ReleasePools(); }
		public virtual void ReleasePools() { }
		public virtual void Clear() { }

		public virtual zenderiaFXObject CI( float ptcl_life ) { return null; }
		public virtual bool CUD( float elapsed_frame ) { return false; }
		public virtual bool CUI( float elapsed_frame ) { return false; }
		public virtual void CA() { }

	}

	public abstract class zenderiaFXObject : zenderiaFXObjectBase
	{
		private const string CRQ = "_crq_";
		/// <summary>
		/// Camera pose cached by SetCamInfo and shared by all instances, so per-object updates can
		/// read it without touching the camera's transform.
		/// </summary>
		public static Camera _camera = null;
		public static Vector3 _cam_pos = Vector3.zero;
		public static Quaternion _cam_rot = Quaternion.identity;
		public static Vector3 _cam_forward = Vector3.zero;
		public static Vector3 _cam_up = Vector3.zero;
		public static Vector3 _cam_right = Vector3.zero;

		public string m_name;
		public zenderiaFX m_fx;
		public zenderiaFXPlug m_plug;
		public Mesh m_mesh;
		public Material m_mate;
		/// <summary>
		/// These arrays alias the buffers of the pooled lists below and are handed straight to the
		/// mesh, so writing them changes what is uploaded next.
		/// </summary>
		public Vector3[] m_verts;
		public Vector2[] m_uvs;
		public Color[] m_colors;
		public int[] m_tris;
		public zenderiaList<Vector3> m_vert_list;
		public zenderiaList<Vector2> m_uv_list;
		public zenderiaList<Color> m_color_list;
		public zenderiaList<int> m_tri_list;
		public bool m_update_color;
		/// <summary>
		/// Counts vertices, not quads: four per quad, so 10 quads give 40.
		/// </summary>
		public int m_max_poly_idx;
		/// <summary>
		/// Vertex index where the used range ends; SetLastUsePolyIdx zeroes anything between a new
		/// end and this one.
		/// </summary>
		public int m_last_use_poly_idx;
		/// <summary>
		/// Index into the effect's texture, shader-name and texture-name lists, read by
		/// InitMaterial.
		/// </summary>
		protected int m_res_id;
		//! テクスチャ全体のUV（CreateMesh用、SetVtxPosの頂点順）
		protected static readonly Vector2[] ms_full_uvs = { new Vector2( 0, 0 ), new Vector2( 1, 0 ), new Vector2( 0, 1 ), new Vector2( 1, 1 ) };
		public int m_child_pi;
		public zenderiaFXParticle2ChildWork m_p2child_work;
		public zenderiaFXParticle2ChildPlug m_p2child_plug;

		// ----

		public override void Clear()
		{
			// Only drops references; returning the mesh, material and lists is left to
			// ReleasePools.
			base.Clear();
			this.m_name = null;
			this.m_fx = null;
			this.m_plug = null;
			this.m_mesh = null;
			this.m_mate = null;
			this.m_verts = null;
			this.m_uvs = null;
			this.m_colors = null;
			this.m_tris = null;
			this.m_vert_list = null;
			this.m_uv_list = null;
			this.m_color_list = null;
			this.m_tri_list = null;
			this.m_update_color = false;
			this.m_max_poly_idx = 0;
			this.m_last_use_poly_idx = 0;
			this.m_res_id = 0;
			this.m_child_pi = 0;
			this.m_p2child_work = null;
			this.m_p2child_plug = null;
		}

		public static void ReleasePool( ref zenderiaFXObjectBase obj )
		{
			// A base object that is not a zenderiaFXObject casts to null, which the overload below
			// ignores, but the caller's reference is still cleared.
			zenderiaFXObject release = obj as zenderiaFXObject;
			zenderiaFXObject.ReleasePool( ref release );
			obj = null;
		}

		public static void ReleasePool( ref zenderiaFXObject obj )
		{
			if( obj == null ) return;

			// Cleared before pooling, so a pooled object holds no links to its previous effect.
			obj.Clear();

			// ----

			if( obj is zenderiaFXSprite ) {
				zenderiaFXSprite release = obj as zenderiaFXSprite;
				zenderiaTPool<zenderiaFXSprite>.Release( ref release );

			} else if( obj is zenderiaFXTrail ) {
				zenderiaFXTrail release = obj as zenderiaFXTrail;
				zenderiaTPool<zenderiaFXTrail>.Release( ref release );

			} else if( obj is zenderiaFXParticle2 ) {
				zenderiaFXParticle2 release = obj as zenderiaFXParticle2;
				zenderiaTPool<zenderiaFXParticle2>.Release( ref release );

			}

			obj = null;
		}

		public zenderiaFXObject() { }

		public zenderiaFXObject( int res_id )
		{
			this.m_res_id = res_id;
		}

		protected void SetResID( int res_id ) { this.m_res_id = res_id; }

		public void Init( zenderiaFX fx, zenderiaFXPlug plug )
		{
			this.m_fx = fx;
			this.m_plug = plug;
			// Reset runs before Init, so subclass setup starts from reset state.
			this.Reset();
			this.Init();
		}

		public void InitMaterial()
		{
			Texture tex = null;
			zenderiaFX.ResourceLoadWork work = null;
			// A child particle loads through its root's effect rather than its own plug.
			if( this.m_p2child_work == null ) {
				work = this.m_plug.GetFx().GetResourceLoadWork();
			} else {
				work = this.m_p2child_work.root.m_plug.GetFx().GetResourceLoadWork();
			}
			// The texture stays null when no load work exists, and the material is requested
			// without one.
			if( work != null ) tex = work.textures[this.m_res_id];
			// The material is fetched once; later calls keep the existing one.
			if( this.m_mate == null ) {
				this.m_mate = zenderiaFXManager.GetMaterial( this.m_fx.GetShaderNameList().buffer[this.m_res_id], this.m_fx.GetTextureNameList().buffer[this.m_res_id], tex, this.m_fx.GetRenderQueue() );
			}
		}

		public void SetRenderQueue( int render_queue )
		{
			if( this.m_mate != null ) {
				// The first call swaps in a copy named CRQ and hands the original back to the
				// cache or destroys it. Later calls see the name and only set the queue, so the
				// queue lands on this object's own copy.
				if( this.m_mate.name != CRQ ) {
					Material mat = new Material( this.m_mate );
					if( zenderiaFXManager.MaterialCache != null ) {
						zenderiaFXManager.MaterialCache.Release( this.m_mate );
					} else {
						GameObject.Destroy( this.m_mate );
					}
					mat.name = CRQ;
					this.m_mate = mat;
				}
				this.m_mate.renderQueue = render_queue;
			}
		}

		protected void CreateMesh( int poly_max, Color color, Vector2[] uvs )
		{
			// poly_max is a quad count; with 10 quads this makes 40 vertices and, below, 60
			// triangle indices.
			int max = poly_max * 4;
			// The buffers are rebuilt only when the mesh is missing or its size changed; the same
			// size reuses them and just resets the contents.
			if( this.m_mesh == null || this.m_max_poly_idx != max ) {
				this.m_max_poly_idx = max;
				if( this.m_mesh != null ) {
					this.m_mesh.Clear();
				} else {
					this.m_mesh = new Mesh();
				}
				if( this.m_vert_list == null ) {
					this.m_vert_list = zenderiaTListPool<zenderiaList<Vector3>>.Get( max, true );
				} else {
					this.m_vert_list.Capacity = max;
				}
				if( this.m_uv_list == null ) {
					this.m_uv_list = zenderiaTListPool<zenderiaList<Vector2>>.Get( max, true );
				} else {
					this.m_uv_list.Capacity = max;
				}
				if( this.m_color_list == null ) {
					this.m_color_list = zenderiaTListPool<zenderiaList<Color>>.Get( max, true );
				} else {
					this.m_color_list.Capacity = max;
				}
				if( this.m_tri_list != null ) {
					this.m_tri_list.Clear();
					zenderiaTPool<zenderiaList<int>>.Release( ref this.m_tri_list );
				}
				// The triangle list is returned and fetched again rather than resized, sized at
				// six indices per quad.
				this.m_tri_list = zenderiaTListPool<zenderiaList<int>>.GetSame( poly_max * 6, true );
				this.m_verts = this.m_vert_list.buffer;
				this.m_uvs = this.m_uv_list.buffer;
				this.m_colors = this.m_color_list.buffer;
				this.m_tris = this.m_tri_list.buffer;
				int idx1 = 0;
				int idx2 = 0;
				int work_max = this.m_max_poly_idx;
				// Each quad takes the four given UVs in order and winds as triangles (0,2,1) and
				// (2,3,1), so uvs needs at least four entries.
				while( idx1 < work_max ) {
					this.m_uvs[idx1] = uvs[0];
					this.m_uvs[idx1 + 1] = uvs[1];
					this.m_uvs[idx1 + 2] = uvs[2];
					this.m_uvs[idx1 + 3] = uvs[3];
					this.m_colors[idx1] = color;
					this.m_colors[idx1 + 1] = color;
					this.m_colors[idx1 + 2] = color;
					this.m_colors[idx1 + 3] = color;
					this.m_tris[idx2] = idx1;
					this.m_tris[idx2 + 1] = 2 + idx1;
					this.m_tris[idx2 + 2] = 1 + idx1;
					this.m_tris[idx2 + 3] = 2 + idx1;
					this.m_tris[idx2 + 4] = 3 + idx1;
					this.m_tris[idx2 + 5] = 1 + idx1;
					idx1 += 4;
					idx2 += 6;
				}
			} else {
				// The triangles already hold the same pattern here, so only positions, UVs and
				// colors are reset, and positions go to zero.
				Vector3 vert = new Vector3( 0.0f, 0.0f, 0.0f );
				int idx1 = 0;
				int work_max = this.m_max_poly_idx;
				while( idx1 < work_max ) {
					this.m_verts[idx1] = vert;
					this.m_verts[idx1 + 1] = vert;
					this.m_verts[idx1 + 2] = vert;
					this.m_verts[idx1 + 3] = vert;
					this.m_uvs[idx1] = uvs[0];
					this.m_uvs[idx1 + 1] = uvs[1];
					this.m_uvs[idx1 + 2] = uvs[2];
					this.m_uvs[idx1 + 3] = uvs[3];
					this.m_colors[idx1] = color;
					this.m_colors[idx1 + 1] = color;
					this.m_colors[idx1 + 2] = color;
					this.m_colors[idx1 + 3] = color;
					idx1 += 4;
				}
			}
			// Vertices are assigned before triangles so Unity never sees indices beyond the
			// current vertex count.
			this.m_mesh.vertices = this.m_verts;
			this.m_mesh.triangles = this.m_tris;
			this.m_mesh.uv = this.m_uvs;
			this.m_mesh.colors = this.m_colors;
			this.m_mesh.MarkDynamic();
			this.m_mesh.bounds = zenderiaFXManager.MeshBounds;
			// Marks the whole buffer as used, so the next SetLastUsePolyIdx can zero every quad
			// past its new end.
			this.m_last_use_poly_idx = this.m_max_poly_idx;
		}

		public void ExtendMesh()
		{
			if( this.m_mesh == null ) return;
			// A child particle grows the shared sample first and starts from its arrays, so both
			// end up with matching sizes.
			if( this.m_p2child_plug != null ) {
				zenderiaFXObject sample = this.m_p2child_work.sample;
				sample.ExtendMesh();
				this.m_verts = sample.m_verts;
				this.m_tris = sample.m_tris;
				this.m_uvs = sample.m_uvs;
				this.m_colors = sample.m_colors;
			}

			// ----

			int idx1 = this.m_verts.Length >> 2;
			// Quad count grows by two times below 256 and by 1.5 times, rounded, above that,
			// capped at 16000. For example, 100 quads become 200, 400 become 600, and 12000 become
			// 18000, which is cut to 16000.
			int max_rate; if( idx1 < 256 ) { max_rate = idx1 + idx1; } else { max_rate = ( int )( idx1 * 1.5f + 0.5f ); }
			if( max_rate > 16000 ) max_rate = 16000;
			this.m_max_poly_idx = max_rate * 4;
			if( this.m_vert_list == null ) {
				this.m_vert_list = zenderiaTListPool<zenderiaList<Vector3>>.Get( this.m_max_poly_idx, true );
			} else {
				this.m_vert_list.Capacity = this.m_max_poly_idx;
			}
			if( this.m_uv_list == null ) {
				this.m_uv_list = zenderiaTListPool<zenderiaList<Vector2>>.Get( this.m_max_poly_idx, true );
			} else {
				this.m_uv_list.Capacity = this.m_max_poly_idx;
			}
			if( this.m_color_list == null ) {
				this.m_color_list = zenderiaTListPool<zenderiaList<Color>>.Get( this.m_max_poly_idx, true );
			} else {
				this.m_color_list.Capacity = this.m_max_poly_idx;
			}
			if( this.m_tri_list != null ) {
				this.m_tri_list.Clear();
				zenderiaTPool<zenderiaList<int>>.Release( ref this.m_tri_list );
			}
			this.m_tri_list = zenderiaTListPool<zenderiaList<int>>.GetSame( max_rate * 6, true );
			Vector3[] verts = this.m_vert_list.buffer;
			Vector2[] uvs = this.m_uv_list.buffer;
			Color[] colors = this.m_color_list.buffer;
			int[] tris = this.m_tri_list.buffer;
			// Old contents are copied to the front of the new buffers so quads already in use keep
			// their data.
			this.m_verts.CopyTo( verts, 0 );
			this.m_tris.CopyTo( tris, 0 );
			this.m_uvs.CopyTo( uvs, 0 );
			this.m_colors.CopyTo( colors, 0 );

			// ----

			Vector2 uv1 = this.m_uvs[0];
			Vector2 uv2 = this.m_uvs[1];
			Vector2 uv3 = this.m_uvs[2];
			Vector2 uv4 = this.m_uvs[3];
			Color color = this.m_colors[0];
			Vector3 vert = Vector3.zero;
			int idx2 = idx1 * 4;
			int idx3 = idx1 * 6;
			int work_max = this.m_max_poly_idx;
			// Appended quads start collapsed at the origin, with the same winding as CreateMesh.
			while( idx2 < work_max ) {
				verts[idx2] = vert;
				verts[idx2 + 1] = vert;
				verts[idx2 + 2] = vert;
				verts[idx2 + 3] = vert;
				uvs[idx2] = uv1;
				uvs[idx2 + 1] = uv2;
				uvs[idx2 + 2] = uv3;
				uvs[idx2 + 3] = uv4;
				colors[idx2] = color;
				colors[idx2 + 1] = color;
				colors[idx2 + 2] = color;
				colors[idx2 + 3] = color;
				tris[idx3] = idx2;
				tris[idx3 + 1] = 2 + idx2;
				tris[idx3 + 2] = 1 + idx2;
				tris[idx3 + 3] = 2 + idx2;
				tris[idx3 + 4] = 3 + idx2;
				tris[idx3 + 5] = 1 + idx2;
				idx2 += 4;
				idx3 += 6;
			}

			// ----

			this.m_verts = verts;
			this.m_tris = tris;
			this.m_uvs = uvs;
			this.m_colors = colors;

			// ----

			this.m_mesh.vertices = this.m_verts;
			this.m_mesh.triangles = this.m_tris;
			this.m_mesh.uv = this.m_uvs;
			this.m_mesh.colors = this.m_colors;
			this.m_mesh.bounds = zenderiaFXManager.MeshBounds;
		}

		protected bool CanEmit()
		{
			// A top-level object emits while its effect loops and has not been told to end, or
			// else until the current frame reaches the end frame. A child follows its plug's
			// enable flag.
			if( this.m_p2child_plug == null ) {
				if( this.m_fx.IsLoop() && !this.m_fx.LoopEnd ) {
					return true;
				} else {
					return this.m_fx.GetCurFrame() < this.m_fx.GetEndFrame();
				}
			} else {
				return this.m_p2child_plug.enable;
			}
		}

		protected virtual bool IsDraw() { return true; }

		/// <summary>
		/// poly_idx is a vertex index stepped by 4. If the end drops from 40 to 24, vertices 24 to
		/// 39 are zeroed, so those quads draw nothing. A larger value zeroes nothing.
		/// </summary>
		protected void SetLastUsePolyIdx( int poly_idx )
		{
			int lup_idx = m_last_use_poly_idx;
			// Clamped so a stale end past a smaller buffer cannot index out of range.
			if( lup_idx > m_max_poly_idx ) lup_idx = m_max_poly_idx;
			this.m_last_use_poly_idx = poly_idx;
			Vector3 vert = Vector3.zero;
			for( ; poly_idx < lup_idx; poly_idx += 4 ) {
				this.m_verts[poly_idx] = vert;
				this.m_verts[poly_idx + 1] = vert;
				this.m_verts[poly_idx + 2] = vert;
				this.m_verts[poly_idx + 3] = vert;
			}
		}

		public override void OnDestroy()
		{
			if( this.m_mesh != null ) {
				GameObject.Destroy( this.m_mesh );
				this.m_mesh = null;
			}
			if( this.m_mate != null ) {
				if( zenderiaFXManager.MaterialCache != null ) {
					zenderiaFXManager.MaterialCache.Release( this.m_mate );
				} else {
					GameObject.Destroy( this.m_mate );
				}
				this.m_mate = null;
			}
			// The base call reaches ReleasePools, which finds the mesh and material already
			// cleared and then returns the child data and lists.
			base.OnDestroy();
		}

		public override void ReleasePools()
		{
			if( this.m_mesh != null ) {
				GameObject.Destroy( this.m_mesh );
				this.m_mesh = null;
			}
			if( this.m_mate != null ) {
				if( zenderiaFXManager.MaterialCache != null ) {
					zenderiaFXManager.MaterialCache.Release( this.m_mate );
				} else {
					GameObject.Destroy( this.m_mate );
				}
				this.m_mate = null;
			}
			// An object with a child plug returns only the plug; the child work is returned only
			// when no plug is set.
			if( this.m_p2child_plug != null ) {
				this.m_p2child_plug.Clear();
				zenderiaTPool<zenderiaFXParticle2ChildPlug>.Release( ref this.m_p2child_plug );
			} else if( this.m_p2child_work != null ) {
				this.m_p2child_work.Clear();
				zenderiaTPool<zenderiaFXParticle2ChildWork>.Release( ref this.m_p2child_work );
			}
			if( this.m_vert_list != null ) {
				this.m_vert_list.Clear();
				// The aliasing array is cleared with its list, since the buffer now belongs to the
				// pool.
				zenderiaTPool<zenderiaList<Vector3>>.Release( ref this.m_vert_list ); this.m_verts = null;
			}
			if( this.m_uv_list != null ) {
				this.m_uv_list.Clear();
				zenderiaTPool<zenderiaList<Vector2>>.Release( ref this.m_uv_list ); this.m_uvs = null;
			}
			if( this.m_color_list != null ) {
				this.m_color_list.Clear();
				zenderiaTPool<zenderiaList<Color>>.Release( ref this.m_color_list ); this.m_colors = null;
			}
			if( this.m_tri_list != null ) {
				this.m_tri_list.Clear();
				zenderiaTPool<zenderiaList<int>>.Release( ref this.m_tri_list ); this.m_tris = null;
			}
			base.ReleasePools();
		}

		// ----

		public virtual void Reset() { }
		public virtual void Init() { }
		public virtual void Update( Camera camera, float elapsed_frame ) { }

		public virtual bool IsActive() { return false; }

		public virtual void OnLooped() { }

		public virtual void Draw( Camera camera )
		{
			// Only colors are pushed again here, when either the plug or the object flags a
			// change.
			if( this.m_plug.update_color || this.m_update_color ) {
				this.m_mesh.colors = this.m_colors;
			}
		}

		// ----

		public override void CSU() { this.m_child_pi = 0; }

		public static void SetCamInfo( Camera camera )
		{
			zenderiaFXObject._camera = camera;
			// A null camera is stored, but the cached pose keeps its previous values.
			if( camera != null ) {
				zenderiaFXObject._cam_pos = camera.transform.position;
				zenderiaFXObject._cam_rot = camera.transform.rotation;
				zenderiaFXObject._cam_forward = camera.transform.forward;
				zenderiaFXObject._cam_up = camera.transform.up;
				zenderiaFXObject._cam_right = camera.transform.right;
			}
		}

	}

} // namespace rhyme
