// Stand-in for the Unity engine's scene objects, written from the calls that the game and the example make.
// The engine itself is not rebuilt: a GameObject holds components, and SendMessage calls a named method on each.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine {
	public class GameObject {
		readonly List<Component> components = new List<Component>();

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component {
			foreach (Component component in components)
				if (component is T found) return found;
			return null;
		}

		/// <summary>Calls the named method, public or not, on every component that has one.</summary>
		public void SendMessage(string methodName) {
			foreach (Component component in components.ToArray()) {
				MethodInfo method = component.GetType().GetMethod(methodName,
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				try {
					method?.Invoke(component, null);
				} catch (TargetInvocationException e) {
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}
	}

	public class Component {
		public GameObject gameObject;
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
	}

	public class MonoBehaviour : Component {
	}

	public class Material {
		public Texture2D mainTexture;
	}

	public class Renderer : Component {
		public Material material = new Material();
	}

	public class TextAsset {
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	public class AudioClip {
		public string name;
	}

	/// <summary>The stand-in's speaker: each sound played is its clip's name, a line on standard output.</summary>
	public class AudioSource : Component {
		public void PlayOneShot(AudioClip clip) => Console.WriteLine(clip.name);
	}

	public static class Application {
		public static int targetFrameRate = 30;
		public static event Action quitting;
		public static void Quit() => quitting?.Invoke();
	}

	public static class Time {
		/// <summary>One frame at the target frame rate.</summary>
		public static float deltaTime => 1f / Application.targetFrameRate;
	}
}
