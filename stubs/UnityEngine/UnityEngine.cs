// Stand-in for Unity's engine (the host of the game's scripts), which is not rebuilt here:
// plain types with only the members that InfinityEngine calls.
using System;

namespace UnityEngine {
	public static class Debug {
		/// <summary>
		/// Writes the message to standard error.
		/// </summary>
		public static void LogError(object message) { Console.Error.WriteLine(message); }
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
	}

	public struct Vector4 {
		public float x, y, z, w;
		public Vector4(float x, float y, float z = 0, float w = 0) { this.x = x; this.y = y; this.z = z; this.w = w; }
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}
}

namespace UnityEngine.UI {
	/// <summary>
	/// Holds the namespace that InfinityEngine imports and uses nothing of.
	/// </summary>
	internal class Placeholder { }
}
