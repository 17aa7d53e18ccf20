// Stand-in for Unity's Rect: a 2-D rectangle given by position and size.
namespace UnityEngine
{
	public struct Rect
	{
		private float m_XMin;
		private float m_YMin;
		private float m_Width;
		private float m_Height;

		public Rect(float x, float y, float width, float height)
		{
			this.m_XMin = x;
			this.m_YMin = y;
			this.m_Width = width;
			this.m_Height = height;
		}

		public float x { get { return this.m_XMin; } set { this.m_XMin = value; } }
		public float y { get { return this.m_YMin; } set { this.m_YMin = value; } }
		public float width { get { return this.m_Width; } set { this.m_Width = value; } }
		public float height { get { return this.m_Height; } set { this.m_Height = value; } }

		/// <summary>
		/// xMin, yMin, xMax and yMax are read-only in this stub; in Unity each has a setter that
		/// moves that edge and keeps the opposite edge in place.
		/// </summary>
		public float xMin { get { return this.m_XMin; } }
		public float yMin { get { return this.m_YMin; } }
		public float xMax { get { return this.m_XMin + this.m_Width; } }
		public float yMax { get { return this.m_YMin + this.m_Height; } }

		public Vector2 position
		{
			get { return new Vector2(this.m_XMin, this.m_YMin); }
			set
			{
				this.m_XMin = value.x;
				this.m_YMin = value.y;
			}
		}

		public Vector2 size
		{
			get { return new Vector2(this.m_Width, this.m_Height); }
			set
			{
				this.m_Width = value.x;
				this.m_Height = value.y;
			}
		}

		public Vector2 center { get { return new Vector2(this.m_XMin + this.m_Width * 0.5f, this.m_YMin + this.m_Height * 0.5f); } }

		public override string ToString()
		{
			return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", this.x, this.y, this.width, this.height);
		}
	}
}
