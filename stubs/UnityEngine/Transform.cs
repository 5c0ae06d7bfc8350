// A stand-in for the Unity engine, not the engine: the transform tree. World values compose through
// the parents; setting a world value sets the local one.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// World values are recomputed on each read by walking up the parents.
	/// </summary>
	public class Transform : Component
	{
		private Transform m_parent = null;
		private readonly List<Transform> m_children = new List<Transform>();

		public Vector3 localPosition { get; set; } = Vector3.zero;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Vector3 position
		{
			get {
				if (m_parent == null) return localPosition;
				return m_parent.position + m_parent.rotation * Scale(m_parent.lossyScale, localPosition);
			}
			set {
				if (m_parent == null) { localPosition = value; return; }
				Vector3 local = Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position);
				localPosition = Unscale(local, m_parent.lossyScale);
			}
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
			set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			// Scales multiply axis by axis, ignoring rotation, so under a rotated, unevenly scaled
			// parent this differs from Unity, whose lossyScale accounts for rotation.
			get { return m_parent == null ? localScale : Scale(m_parent.lossyScale, localScale); }
		}

		// Setting the parent keeps the world position, rotation and scale.
		public Transform parent
		{
			get { return m_parent; }
			set {
				Vector3 world_pos = position;
				Quaternion world_rot = rotation;
				Vector3 world_scale = lossyScale;
				if (m_parent != null) m_parent.m_children.Remove(this);
				m_parent = value;
				if (m_parent != null) m_parent.m_children.Add(this);
				position = world_pos;
				rotation = world_rot;
				localScale = m_parent == null ? world_scale : Unscale(world_scale, m_parent.lossyScale);
			}
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		public Vector3 forward
		{
			get { return rotation * new Vector3(0, 0, 1); }
		}

		public Vector3 up
		{
			get { return rotation * new Vector3(0, 1, 0); }
		}

		public Vector3 right
		{
			get { return rotation * new Vector3(1, 0, 0); }
		}

		private static Vector3 Scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		// A zero scale axis cannot be undone; it gives 0 there.
		private static Vector3 Unscale(Vector3 v, Vector3 s)
		{
			return new Vector3(s.x != 0 ? v.x / s.x : 0, s.y != 0 ? v.y / s.y : 0, s.z != 0 ? v.z / s.z : 0);
		}
	}
}
