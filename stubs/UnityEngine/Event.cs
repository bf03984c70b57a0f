// Stand-in for UnityEngine.Event / EventType (the IMGUI event: Repaint normally, KeyDown in a frame where the host pressed a key).
namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		Ignore = 11,
		Used = 12,
		[System.Obsolete("Use KeyDown")] keyDown = 4,
	}

	public sealed class Event
	{
		static Event s_Current = new Event();

		public EventType type = EventType.Repaint;
		public KeyCode keyCode = KeyCode.None;

		public static Event current
		{
			get { return s_Current; }
			set { s_Current = value ?? new Event(); }
		}

		public void Use()
		{
			type = EventType.Used;
		}

		// Frame start: a KeyDown event for the first key the host pressed this frame, else Repaint.
		internal static void _beginFrame()
		{
			Event e = new Event();
			KeyCode k = Input._firstKeyDown();
			if (k != KeyCode.None)
			{
				e.type = EventType.KeyDown;
				e.keyCode = k;
			}
			s_Current = e;
		}

		internal static void _reset()
		{
			s_Current = new Event();
		}
	}
}
