// Stand-in for the Unity engine: Time, Application, Screen and Cursor.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		static float m_DeltaTime, m_TimeScale = 1f;
		internal static bool inFixedStep;
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float fixedTime { get; internal set; }
		public static float fixedDeltaTime = 0.02f;
		public static int frameCount { get; private set; }
		// Deterministic: the sum of the frame times the host has run.
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : m_DeltaTime; } }
		/// <summary>
		/// This returns the frame's scaled delta unchanged. Unity's smoothDeltaTime is smoothed
		/// over recent frames.
		/// </summary>
		public static float smoothDeltaTime { get { return m_DeltaTime; } }
		public static float timeScale { get { return m_TimeScale; } set { m_TimeScale = Mathf.Max(0f, value); } }

		internal static void BeginFrame(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			m_DeltaTime = dt * m_TimeScale;
			time += m_DeltaTime;
		}
		internal static void Reset()
		{
			time = unscaledTime = unscaledDeltaTime = fixedTime = m_DeltaTime = 0f;
			m_TimeScale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
			inFixedStep = false;
		}
	}

	public static class Application
	{
		public static string dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
		public static string persistentDataPath = Path.Combine(AppContext.BaseDirectory, "Persistent");
		public static string version = "1.0";
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate = -1;
		public static bool runInBackground;
		public static void Quit() { Engine.quitRequested = true; }
		/// <summary>
		/// The exit code is ignored and only the quit flag is set. Unity ends the player with that
		/// code.
		/// </summary>
		public static void Quit(int exitCode) { Engine.quitRequested = true; }

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void RaiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
		public static bool fullScreen;
		public static float dpi = 96f;
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
	}

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

	public static class Cursor
	{
		public static bool visible = true;
		public static CursorLockMode lockState;
	}
}
