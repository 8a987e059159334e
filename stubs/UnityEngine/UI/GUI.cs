// Stand-in for the Unity engine: IMGUI (GUI, GUILayout, GUILayoutOption); controls are recorded by IMGUIRecorder.
namespace UnityEngine
{
	public class GUI
	{
		static GUISkin s_Skin;
		static GUISkin s_DefaultSkin;

		// Setting null gives the default skin back, as Unity.
		public static GUISkin skin
		{
			get
			{
				if (s_Skin != null) return s_Skin;
				if (s_DefaultSkin == null) s_DefaultSkin = new GUISkin { name = "DefaultSkin" };
				return s_DefaultSkin;
			}
			set { s_Skin = value; }
		}

		public static Color color = Color.white;
		public static Color backgroundColor = Color.white;
		public static Color contentColor = Color.white;
		/// <summary>
		/// No control in this stub reads enabled or the color fields. In Unity, with enabled false,
		/// controls are drawn greyed and ignore input.
		/// </summary>
		public static bool enabled = true;

		/// <summary>
		/// These GUI controls ignore position and style, which Unity uses to draw the control. Here
		/// only the control kind and its text are passed to IMGUIRecorder.
		/// </summary>
		public static void Label(Rect position, string text) { IMGUIRecorder.Label("Label", text); }
		public static void Label(Rect position, string text, GUIStyle style) { IMGUIRecorder.Label("Label", text); }
		public static void Box(Rect position, string text) { IMGUIRecorder.Label("Box", text); }
		public static void Box(Rect position, string text, GUIStyle style) { IMGUIRecorder.Label("Box", text); }
		public static bool Button(Rect position, string text) { return IMGUIRecorder.Button(text); }
		public static bool Button(Rect position, string text, GUIStyle style) { return IMGUIRecorder.Button(text); }
		public static string TextField(Rect position, string text) { return IMGUIRecorder.Field("TextField", text, 0); }
		public static string TextField(Rect position, string text, int maxLength) { return IMGUIRecorder.Field("TextField", text, maxLength); }
		public static string TextField(Rect position, string text, GUIStyle style) { return IMGUIRecorder.Field("TextField", text, 0); }
		public static bool Toggle(Rect position, bool value, string text) { return IMGUIRecorder.Toggle(value, text); }
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return IMGUIRecorder.Toggle(value, text); }
		public static void DrawTexture(Rect position, Texture image) { IMGUIRecorder.Label("Texture", image != null ? image.name : "null"); }
	}

	public sealed class GUILayoutOption
	{
		internal enum Type { fixedWidth, fixedHeight, minWidth, maxWidth, minHeight, maxHeight, stretchWidth, stretchHeight }

		internal readonly Type type;
		internal readonly object value;

		internal GUILayoutOption(Type type, object value) { this.type = type; this.value = value; }
	}

	// No layout: the groups are no-ops, the controls go to IMGUIRecorder.
	public class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		/// <summary>
		/// Returns the position it was given unchanged. Unity returns the position moved by the
		/// user's scrolling.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }

		public static void Label(string text, params GUILayoutOption[] options) { IMGUIRecorder.Label("Label", text); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { IMGUIRecorder.Label("Label", text); }
		public static void Box(string text, params GUILayoutOption[] options) { IMGUIRecorder.Label("Box", text); }
		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { IMGUIRecorder.Label("Box", text); }
		public static bool Button(string text, params GUILayoutOption[] options) { return IMGUIRecorder.Button(text); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return IMGUIRecorder.Button(text); }
		public static string TextField(string text, params GUILayoutOption[] options) { return IMGUIRecorder.Field("TextField", text, 0); }
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return IMGUIRecorder.Field("TextField", text, maxLength); }
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return IMGUIRecorder.Field("TextField", text, 0); }
		public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) { return IMGUIRecorder.Field("PasswordField", password, 0, maskChar); }
		public static string PasswordField(string password, char maskChar, int maxLength, params GUILayoutOption[] options) { return IMGUIRecorder.Field("PasswordField", password, maxLength, maskChar); }
		public static string TextArea(string text, params GUILayoutOption[] options) { return IMGUIRecorder.Field("TextArea", text, 0); }
		public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) { return IMGUIRecorder.Field("TextArea", text, maxLength); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return IMGUIRecorder.Toggle(value, text); }
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return IMGUIRecorder.Toggle(value, text); }

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(GUILayoutOption.Type.minWidth, minWidth); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(GUILayoutOption.Type.maxWidth, maxWidth); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(GUILayoutOption.Type.minHeight, minHeight); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(GUILayoutOption.Type.maxHeight, maxHeight); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.stretchWidth, expand ? 1 : 0); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.stretchHeight, expand ? 1 : 0); }
	}
}
