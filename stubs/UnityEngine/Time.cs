// Stand-in for the Unity engine: Time, the clock the engine loop advances frame by frame.
namespace UnityEngine
{
	public static class Time
	{
		static float m_timeScale = 1f;

		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }

		public static float timeScale
		{
			get { return m_timeScale; }
			set { m_timeScale = value < 0f ? 0f : value; }
		}

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			// This advances only by the dt the loop passes, unlike Unity, where it follows the
			// real clock.
			realtimeSinceStartup += dt;
			deltaTime = dt * m_timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			deltaTime = time = unscaledDeltaTime = realtimeSinceStartup = 0f;
			frameCount = 0;
			m_timeScale = 1f;
		}
	}
}
