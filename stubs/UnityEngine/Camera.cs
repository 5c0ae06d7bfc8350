// A stand-in for the Unity engine, not the engine: a camera that renders nothing and gives the
// matrices Unity's would (OpenGL-style clip space, view space looking down -z).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private static readonly List<Camera> ms_cameras = new List<Camera>();

		public bool orthographic { get; set; } = false;
		public float fieldOfView { get; set; } = 60;
		public float aspect { get; set; } = 16f / 9f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000;
		public float orthographicSize { get; set; } = 5;

		public Camera()
		{
			ms_cameras.Add(this);
		}

		// The first live Camera.
		public static Camera main
		{
			get {
				ms_cameras.RemoveAll(c => !c);
				return ms_cameras.Count > 0 ? ms_cameras[0] : null;
			}
		}

		public Matrix4x4 projectionMatrix
		{
			get {
				var m = new Matrix4x4();
				float near = nearClipPlane, far = farClipPlane;
				if (orthographic) {
					m[0, 0] = 1 / (orthographicSize * aspect);
					m[1, 1] = 1 / orthographicSize;
					m[2, 2] = -2 / (far - near);
					m[2, 3] = -(far + near) / (far - near);
					m[3, 3] = 1;
				} else {
					float f = 1 / (float)Math.Tan(fieldOfView * Math.PI / 360);
					m[0, 0] = f / aspect;
					m[1, 1] = f;
					m[2, 2] = -(far + near) / (far - near);
					m[2, 3] = -2 * far * near / (far - near);
					m[3, 2] = -1;
				}
				return m;
			}
		}

		// Scale(1, 1, -1) times the inverse of the camera's position and rotation.
		public Matrix4x4 worldToCameraMatrix
		{
			get {
				Quaternion inv = Quaternion.Inverse(transform.rotation);
				Vector3 x = inv * new Vector3(1, 0, 0), y = inv * new Vector3(0, 1, 0), z = inv * new Vector3(0, 0, 1);
				Vector3 t = inv * (Vector3.zero - transform.position);
				var m = new Matrix4x4();
				m[0, 0] = x.x; m[0, 1] = y.x; m[0, 2] = z.x; m[0, 3] = t.x;
				m[1, 0] = x.y; m[1, 1] = y.y; m[1, 2] = z.y; m[1, 3] = t.y;
				m[2, 0] = -x.z; m[2, 1] = -y.z; m[2, 2] = -z.z; m[2, 3] = -t.z;
				m[3, 3] = 1;
				return m;
			}
		}
	}
}
