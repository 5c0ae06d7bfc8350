using UnityEngine;

namespace rhyme
{
	/// <summary>
	/// One quad of a given size centred on its plug, drawn while the plug is enabled.
	/// </summary>
	public class zenderiaFXSprite : zenderiaFXObject
	{
		private float m_width;
		private float m_height;
		private zenderiaFXParticle2.Param.DM m_draw_mode;

		public zenderiaFXSprite()
		{
		}

		public override void Clear()
		{
			base.Clear();
			m_width = 0;
			m_height = 0;
			m_draw_mode = zenderiaFXParticle2.Param.DM.NORMAL;
		}

		public void SetParam( zenderiaMemReader r )
		{
			SetResID( (int)r.popUInt() );
			m_width = r.popFloat();
			m_height = r.popFloat();
			m_draw_mode = (zenderiaFXParticle2.Param.DM)r.popByte();
			r.Skip( 3 );
		}

		public override void Init()
		{
			InitMaterial();
			CreateMesh( 1, Color.white, ms_full_uvs );
		}

		public override void Update( Camera camera, float elapsed_frame )
		{
			if( ! m_plug.IsEnable( m_fx.GetCurFrame() ) )
			{
				SetLastUsePolyIdx( 0 );
				return;
			}

			// Written relative to the plug's world position, where Draw puts the mesh.
			Transform tm = m_plug.transform;
			Quaternion rot = tm.rotation;
			Vector3 scale = tm.lossyScale;
			Vector3 vx, vy;
			if( m_draw_mode != zenderiaFXParticle2.Param.DM.NORMAL )
			{
				// Faces the camera, keeping the plug's turn about the view axis.
				zenderiaUtil.QuaternionMul( ref rot, ref _cam_rot );
			}
			zenderiaUtil.QuaternionRightUp( out vx, out vy, ref rot );
			vx *= m_width * 0.5f * scale.x;
			vy *= m_height * 0.5f * scale.y;

			// Corners in zenderiaFXParticle2Base.SetVtxPos's order.
			m_verts[0] = Vector3.zero - vx - vy;
			m_verts[1] = vx - vy;
			m_verts[2] = vy - vx;
			m_verts[3] = vx + vy;
			m_last_use_poly_idx = 4;

			Color color = m_plug.real_color;
			if( ! color.Equals( m_colors[0] ) )
			{
				m_colors[0] = m_colors[1] = m_colors[2] = m_colors[3] = color;
				m_update_color = true;
			}
		}

		public override void Draw( Camera camera )
		{
			if( ! m_plug.IsEnable( m_fx.GetCurFrame() ) )
			{
				return;
			}

			m_mesh.vertices = m_verts;
			base.Draw( camera );
			m_update_color = false;
			Graphics.DrawMesh( m_mesh, m_plug.transform.position + m_fx.draw_view_shift, Quaternion.identity, m_mate, m_fx.gameObject.layer, camera );
			m_fx.draw_view_shift += m_fx.add_view_shift;
		}
	}
}
