// Stand-in for UnityEngine's asset and scene-component types (Unity engine): Sprite, AudioClip, Material,
// Texture2D, Camera and Canvas are opaque references; TextAsset holds its text; CanvasGroup and AudioSource hold
// their values; nothing is drawn or played. Also the inspector attributes the scripts carry (RequireComponent
// makes AddComponent add the required component first, as in Unity).
using System;

namespace UnityEngine {
	public sealed class Sprite : Object { }
	public sealed class AudioClip : Object { }
	public class Material : Object { }
	public sealed class Texture2D : Object { }

	public class TextAsset : Object {
		public TextAsset() { }
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public sealed class Camera : Behaviour { }

	public sealed class Canvas : Behaviour {
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
	}

	public interface ICanvasRaycastFilter {
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter {
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }
	}

	public sealed class AudioSource : Behaviour {
		public float volume { get; set; } = 1f;
		public AudioClip clip { get; set; }
		public void Play() { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public sealed class AudioListener : Behaviour {
		public static float volume { get; set; } = 1f;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		public readonly Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	public class PropertyAttribute : Attribute { }

	public sealed class RangeAttribute : PropertyAttribute {
		public RangeAttribute(float min, float max) { }
	}

	public sealed class TextAreaAttribute : PropertyAttribute {
		public TextAreaAttribute(int minLines, int maxLines) { }
	}

	public class TooltipAttribute : PropertyAttribute {
		public TooltipAttribute(string tooltip) { }
	}
}
