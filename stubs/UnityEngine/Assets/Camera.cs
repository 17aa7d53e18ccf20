// Stand-in for Unity's Camera: keeps its settings and does the projection math; nothing is drawn.
namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
	}

	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		Forward = 1,
	}

	public class Camera : Behaviour
	{
		private float? m_Aspect;

		private Matrix4x4? m_Projection;

		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		// The viewport, as a share of the target: (0, 0, 1, 1) is all of it.
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public int cullingMask { get; set; } = -1;

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public RenderTexture targetTexture { get; set; }

		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;

		// The viewport in pixels of the target texture, or of the screen.
		public Rect pixelRect
		{
			get
			{
				Rect r = this.rect;
				float w = this.TargetWidth, h = this.TargetHeight;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
			set
			{
				float w = this.TargetWidth, h = this.TargetHeight;
				this.rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		// Width over height of the viewport until an aspect is set.
		public float aspect
		{
			get
			{
				if (this.m_Aspect.HasValue)
				{
					return this.m_Aspect.Value;
				}
				Rect r = this.pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { this.m_Aspect = value; }
		}

		// The perspective of the field of view, aspect and clip planes until a matrix is set.
		public Matrix4x4 projectionMatrix
		{
			get { return this.m_Projection ?? Matrix4x4.Perspective(this.fieldOfView, this.aspect, this.nearClipPlane, this.farClipPlane); }
			set { this.m_Projection = value; }
		}

		public void ResetAspect()
		{
			this.m_Aspect = null;
		}

		public void ResetProjectionMatrix()
		{
			this.m_Projection = null;
		}

		// Nothing is drawn.
		public void Render()
		{
		}

		// x and y from 0 to 1 across the viewport, z the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			// The view looks down -z, as in OpenGL: the camera's forward axis is flipped.
			Vector3 view = Quaternion.Inverse(this.transform.rotation) * (position - this.transform.position);
			view.z = -view.z;
			Vector4 clip = this.projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
			float w = clip.w != 0f ? clip.w : 1f;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
		}

		// x and y in pixels of the target, z the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 viewport = this.WorldToViewportPoint(position);
			Rect r = this.pixelRect;
			return new Vector3(r.x + viewport.x * r.width, r.y + viewport.y * r.height, viewport.z);
		}

		private float TargetWidth
		{
			get { return this.targetTexture != null ? this.targetTexture.width : Screen.width; }
		}

		private float TargetHeight
		{
			get { return this.targetTexture != null ? this.targetTexture.height : Screen.height; }
		}
	}
}
