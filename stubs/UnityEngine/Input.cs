// Stand-in for the Unity engine's keyboard input: the keys held in a frame are set from outside with SetKeys.
using System.Collections.Generic;

namespace UnityEngine {
	public enum KeyCode { LeftArrow, RightArrow, UpArrow, DownArrow, Z, X, C, V, N, M, Tab, Escape }

	public static class Input {
		static HashSet<KeyCode> held = new HashSet<KeyCode>();
		static HashSet<KeyCode> previous = new HashSet<KeyCode>();

		/// <summary>The keys held in the next frame; a key not held in the frame before went down in it.</summary>
		public static void SetKeys(IEnumerable<KeyCode> keys) {
			previous = held;
			held = new HashSet<KeyCode>(keys);
		}

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
	}
}
