// Stand-in for Unity's engine (namespace UnityEngine), which is not here: plain, with only the members
// the game's scripts call, and the small host side (Host) that plays Unity's part: the scene list,
// one frame, the mouse button and the application messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;

#pragma warning disable 660, 661

namespace UnityEngine {

	public class Object {
		public string name;
		internal bool m_destroyed;
		internal bool m_kept;

		//As Unity's: a destroyed object reads as null.
		public static bool operator ==(Object a, Object b){
			return ReferenceEquals(a, b) || (a is null || a.m_destroyed) && (b is null || b.m_destroyed);
		}

		public static bool operator !=(Object a, Object b){
			return !(a == b);
		}

		/// <summary>
		/// Unlike Unity, which copies the whole hierarchy and its serialized fields, this copies
		/// only the source's own components, shallowly and field by field, with no children, then
		/// sends Awake to each even when the copy is inactive.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation){
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			GameObject copy = new GameObject(source.name + "(Clone)");
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			copy.SetActive(source.activeSelf);
			Object result = copy;
			foreach(Component component in source.m_components){
				Component clone = copy.transform;
				if(!(component is Transform)){
					clone = (Component)component.MemberwiseClone();
					clone.gameObject = copy;
					clone.m_started = false;
					copy.m_components.Add(clone);
				}
				if(ReferenceEquals(component, original)){
					result = clone;
				}
			}
			foreach(Component component in copy.m_components){
				Host.Send(component, "Awake");
			}
			return result;
		}

		public static void Destroy(Object obj, float t = 0.0f){
			Host.sm_timed.Add((Host.sm_timeS + t, () => DestroyImmediate(obj)));
		}

		public static void DestroyImmediate(Object obj){
			if(obj is GameObject gO){
				// Child objects are left alive here, while Unity destroys them with their parent.
				Host.sm_objects.Remove(gO);
				foreach(Component component in gO.m_components){
					component.m_destroyed = true;
				}
			}
			else if(obj is Component component){
				component.gameObject.m_components.Remove(component);
			}
			obj.m_destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target){
			target.m_kept = true;
		}
	}

	public sealed class GameObject : Object {
		internal List<Component> m_components = new List<Component>();
		public Transform transform;
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name){
			this.name = name;
			Host.sm_objects.Add(this);
			transform = AddComponent<Transform>();
		}

		/// <summary>
		/// Awake is sent at once even on an inactive GameObject; Unity waits until the object
		/// becomes active.
		/// </summary>
		public T AddComponent<T>() where T : Component, new(){
			T component = new T();
			component.gameObject = this;
			m_components.Add(component);
			Host.Send(component, "Awake");
			return component;
		}

		public T GetComponent<T>() where T : Component {
			foreach(Component component in m_components){
				if(component is T found){
					return found;
				}
			}
			return null;
		}

		public void SetActive(bool value){
			// Only the flag changes: no OnEnable or OnDisable is sent, unlike Unity.
			activeSelf = value;
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		internal bool m_started;

		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() where T : Component {
			return gameObject.GetComponent<T>();
		}
	}

	public class MonoBehaviour : Component {
		public void StartCoroutine(IEnumerator routine){
			// Whatever the routine yields is ignored, so every yield resumes on the next frame,
			// unlike Unity, where a yielded wait instruction sets the delay.
			if(Host.Step(routine)){
				Host.sm_coroutines.Add((this, routine));
			}
		}

		public void Invoke(string methodName, float time){
			Host.sm_timed.Add((Host.sm_timeS + time, () => Host.Send(this, methodName)));
		}
	}

	public sealed class Transform : Component {
		Transform m_parent;
		public Vector3 localPosition;
		public Quaternion rotation;

		public Vector3 position {
			// Only the parent's position is added; parent rotation and scale are ignored, unlike
			// Unity.
			get { return m_parent is null ? localPosition : m_parent.position + localPosition; }
			set { localPosition = m_parent is null ? value : value - m_parent.position; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation.eulerAngles = value; }
		}

		public Transform parent {
			get { return m_parent; }
			set { Vector3 p = position; m_parent = value; position = p; }
		}
	}

	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y){ this.x = x; this.y = y; }

		public float sqrMagnitude { get { return x * x + y * y; } }

		public static Vector2 operator +(Vector2 a, Vector2 b){ return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator *(Vector2 a, float d){ return new Vector2(a.x * d, a.y * d); }
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z){ this.x = x; this.y = y; this.z = z; }

		public static Vector3 operator +(Vector3 a, Vector3 b){ return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b){ return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
	}

	//Holds its angles as Euler angles: nothing here turns a vector.
	public struct Quaternion {
		public Vector3 eulerAngles;
		public static readonly Quaternion identity;
	}

	public static class Time {
		public static float timeScale = 1.0f;
		/// <summary>
		/// A fixed 0.02 s per frame scaled by timeScale, where Unity measures real frame time.
		/// </summary>
		public static float deltaTime { get { return 0.02f * timeScale; } }
	}

	public static class Application {
		public static int targetFrameRate;
		public static int loadedLevel;

		public static void LoadLevel(int index){ Host.sm_levelToLoad = index; }
		public static void LoadLevel(string name){ LoadLevel(Host.sm_scenes.FindIndex(scene => scene.name == name)); }
	}

	public static class Input {
		/// <summary>
		/// The button number is ignored: any button reads the one host flag.
		/// </summary>
		public static bool GetMouseButton(int button){ return Host.sm_mouseButton; }
	}

	public static class Random {
		static System.Random sm_random = new System.Random();

		public static int Range(int min, int max){ return sm_random.Next(min, max); }
		public static float Range(float min, float max){ return min + (float)sm_random.NextDouble() * (max - min); }
	}

	public static class SystemInfo {
		/// <summary>
		/// The machine name, not Unity's per-device identifier.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
	}

	public static class Physics2D {
		public static Vector2 gravity = new Vector2(0, -9.81f);
	}

	public sealed class Rigidbody2D : Component {
		public Vector2 velocity;
		public bool fixedAngle;
		internal Vector2 m_force;

		public void AddForce(Vector2 force){ m_force = m_force + force; }
	}

	public sealed class HingeJoint2D : Component {
		public Vector2 connectedAnchor;
	}

	public sealed class Camera : Component {
	}

	public sealed class Sprite : Object {
	}

	public sealed class SpriteRenderer : Component {
		public Sprite sprite;
	}

	public sealed class ParticleSystem : Component {
		public bool isPlaying;

		public void Play(){ isPlaying = true; }
		public void Stop(){ isPlaying = false; }
	}

	public static class AudioListener {
		public static float volume = 1.0f;
	}

	//A blank placeholder: a name and a length in seconds.
	public sealed class AudioClip : Object {
		public float length;
	}

	//The speaker's stand-in: Play and Stop print one line each, naming the clip.
	public sealed class AudioSource : Component {
		public AudioClip clip;
		public bool loop;
		public float volume = 1.0f;
		public bool isPlaying { get; private set; }

		public void Play(){
			isPlaying = true;
			Console.WriteLine("AudioSource: play " + clip?.name);
		}

		public void Stop(){
			isPlaying = false;
			Console.WriteLine("AudioSource: stop " + clip?.name);
		}
	}

	public sealed class WWWForm {
		internal List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value){ m_fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i){ AddField(fieldName, i.ToString()); }
	}

	//Real HTTP, finished when constructed: a GET, or a POST of the form's fields.
	public sealed class WWW {
		static HttpClient sm_client = new HttpClient();
		public string error;
		public string text = "";

		public WWW(string url, WWWForm form = null){
			try {
				HttpResponseMessage response = form == null ? sm_client.GetAsync(url).Result
					: sm_client.PostAsync(url, new FormUrlEncodedContent(form.m_fields)).Result;
				text = response.Content.ReadAsStringAsync().Result;
				if(!response.IsSuccessStatusCode){
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch(Exception e){
				error = e.GetBaseException().Message;
			}
		}
	}

	//The host side: plays Unity's part for the start and the tests.
	public static class Host {
		public static List<(string name, Action build)> sm_scenes = new List<(string name, Action build)>();
		public static List<GameObject> sm_objects = new List<GameObject>();
		public static bool sm_mouseButton;
		internal static List<(MonoBehaviour, IEnumerator)> sm_coroutines = new List<(MonoBehaviour, IEnumerator)>();
		internal static List<(float, Action)> sm_timed = new List<(float, Action)>();
		internal static int sm_levelToLoad = -1;
		internal static float sm_timeS;

		public static void RunFrame(){
			List<MonoBehaviour> behaviours = Behaviours();
			foreach(MonoBehaviour behaviour in behaviours){
				if(!behaviour.m_started){
					behaviour.m_started = true;
					Send(behaviour, "Start");
				}
			}
			foreach(MonoBehaviour behaviour in behaviours){
				Send(behaviour, "FixedUpdate");
			}
			float dT = Time.deltaTime;
			foreach(GameObject gO in sm_objects){
				Rigidbody2D body = gO.GetComponent<Rigidbody2D>();
				if(!(body is null) && gO.activeSelf){
					body.velocity = body.velocity + (Physics2D.gravity + body.m_force) * dT;
					body.m_force = new Vector2();
					gO.transform.position = gO.transform.position + new Vector3(body.velocity.x * dT, body.velocity.y * dT, 0);
				}
			}
			foreach(MonoBehaviour behaviour in behaviours){
				Send(behaviour, "Update");
			}
			foreach((MonoBehaviour, IEnumerator) coroutine in sm_coroutines.ToArray()){
				if(coroutine.Item1.m_destroyed || !Step(coroutine.Item2)){
					sm_coroutines.Remove(coroutine);
				}
			}
			sm_timeS += dT;
			List<(float, Action)> due = sm_timed.FindAll(timed => timed.Item1 <= sm_timeS);
			sm_timed.RemoveAll(timed => timed.Item1 <= sm_timeS);
			due.ForEach(timed => timed.Item2());
			if(sm_levelToLoad >= 0){
				LoadLevel(sm_levelToLoad);
			}
		}

		//Destroys every object not kept by DontDestroyOnLoad and builds the scene.
		public static void LoadLevel(int index){
			sm_levelToLoad = -1;
			foreach(GameObject gO in sm_objects.ToArray()){
				if(!gO.m_kept){
					Object.DestroyImmediate(gO);
				}
			}
			Application.loadedLevel = index;
			sm_scenes[index].build();
		}

		//Unity's messages, found by name, private or not.
		public static void Send(Object target, string message, params object[] args){
			MethodInfo method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if(!target.m_destroyed && method != null){
				method.Invoke(target, args);
			}
		}

		public static void SendToAll(string message, params object[] args){
			foreach(MonoBehaviour behaviour in Behaviours()){
				Send(behaviour, message, args);
			}
		}

		static List<MonoBehaviour> Behaviours(){
			return sm_objects.FindAll(gO => gO.activeSelf).SelectMany(gO => gO.m_components.OfType<MonoBehaviour>()).ToList();
		}

		internal static bool Step(IEnumerator routine){
			try {
				return routine.MoveNext();
			}
			catch(Exception e){
				Console.WriteLine(e);
				return false;
			}
		}
	}
}
