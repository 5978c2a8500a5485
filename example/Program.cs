using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Does Unity's part for the game: builds the game scene from the real classes, runs its frames and
/// presses its buttons, reading one command a line: wait S, move X Z, tap NAME.
/// </summary>
public static class Example {
	/// <summary>
	/// Level indices passed to Application.LoadLevel; buildScene leaves the main-menu level empty,
	/// and Main stops once it is loaded.
	/// </summary>
	public const int gameLevel = 1;
	public const int mainMenuLevel = 2;
	/// <summary>
	/// Seconds per frame in wait: for example, wait 1 gives Math.Round(1 / 0.05) = 20 frames.
	/// </summary>
	public const float frameTime = 0.05f;
	public const int arrowCount = 2;

	/// <summary>
	/// Each name must match a public field of MainCameraScript, because buildScene creates these
	/// objects from those field names; GameObject.Find only sees active objects, so a name with no
	/// active object yields null.
	/// </summary>
	private static readonly string[] hiddenPanels = { "playerStatsSCreen", "tutorialWindow", "questDoneWindow", "rateWindow" };

	private static GameObject child(string name, GameObject parent){
		GameObject go = new GameObject (name);
		go.transform.SetParent (parent.transform);
		return go;
	}

	private static AnimationClip clip(Animation animation, string name, float length){
		AnimationClip clip = new AnimationClip { name = name, length = length };
		animation.AddClip (clip, name);
		return clip;
	}

	/// <summary>
	/// The attack clip is added only for animals that can attack; the other four clips are added
	/// for every animal.
	/// </summary>
	private static VictimAI animal(VictimAI.VictimType type, float x, float z, bool canAttack){
		GameObject go = new GameObject (type.ToString ());
		go.transform.position = new Vector3 (x, 0, z);
		go.AddComponent<CharacterController> ();
		Animation animation = go.AddComponent<Animation> ();
		VictimAI victim = go.AddComponent<VictimAI> ();
		victim.victimType = type;
		victim.canAttack = canAttack;
		victim.idleAnimation = clip (animation, "idle", 2f);
		victim.walkAnimation = clip (animation, "walk", 1f);
		victim.runAnimation = clip (animation, "run", 0.8f);
		victim.deathAnimation = clip (animation, "death", 1.5f);
		if (canAttack) {
			victim.attackAnimation = clip (animation, "attack", 1f);
		}
		return victim;
	}

	// The game scene: HUD on the camera, the player at the origin, the quest manager and four animals.
	public static void buildScene(int level){
		if (level == mainMenuLevel) {
			return;
		}
		GameObject canvas = new GameObject ("Canvas");
		canvas.AddComponent<Canvas> ();
		child ("mapBg", canvas);
		// DataHolder is a separate root object, not under the canvas.
		child ("damageLabel", new GameObject ("DataHolder")).AddComponent<Text> ();

		GameObject player = new GameObject ("Player");
		player.tag = "Player";
		player.AddComponent<CharacterController> ();
		// The effect object is assigned after AddComponent has already run Awake;
		// MainCharController's Start hides it on the next frame.
		player.AddComponent<MainCharController> ().levelUpEffect = child ("levelUpEffect", player);
		player.AddComponent<RadiusAttack> ();
		new GameObject ("QuestManager").AddComponent<QuestManager> ();

		GameObject camera = new GameObject ("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera> ();
		MainCameraScript hud = camera.AddComponent<MainCameraScript> ();
		// Wires the HUD by reflection. A public GameObject field gets a new canvas child named
		// after the field. A Component-typed field gets that child with the component added, or,
		// for RectTransform, the child's own transform. Fields of other types, such as the arrows
		// array, are left for later code.
		foreach (FieldInfo field in typeof(MainCameraScript).GetFields (BindingFlags.Public | BindingFlags.Instance)) {
			if (field.FieldType == typeof(GameObject)) {
				field.SetValue (hud, child (field.Name, canvas));
			} else if (typeof(Component).IsAssignableFrom (field.FieldType)) {
				GameObject go = child (field.Name, canvas);
				field.SetValue (hud, field.FieldType == typeof(RectTransform) ? go.transform : go.AddComponent (field.FieldType));
			}
		}
		foreach (string name in hiddenPanels) {
			GameObject.Find (name).SetActive (false);
		}
		// The loop above skips the GameObject[] field, so the arrows are created here, parented
		// under the arrowsObject wired above, and start hidden.
		hud.arrows = new GameObject[arrowCount];
		for (int i = 0; i < arrowCount; i++) {
			hud.arrows [i] = child ("arrow" + i, hud.arrowsObject);
			hud.arrows [i].SetActive (false);
		}

		VictimAI sheep = animal (VictimAI.VictimType.Sheep, 0, 3, false);
		sheep.maxHealth = 60;
		sheep.scareDistance = 2;
		animal (VictimAI.VictimType.Deer, 5, 6, false);
		animal (VictimAI.VictimType.Panther, 25, 0, true).scareDistance = 30;
		animal (VictimAI.VictimType.Boss, 0, 200, true).maxHealth = 500;
	}

	/// <summary>
	/// Unloads whatever ran before, builds the game scene and runs its first frame, where every Start runs.
	/// </summary>
	public static void start(){
		// LoadLevel only records the level. In the first frame the old roots are destroyed and
		// buildScene runs, with each Awake running during AddComponent. The second frame runs
		// Start for the new behaviours with deltaTime 0. The time scale and joystick are reset so
		// state from an earlier run carries no pause or movement.
		Engine.BuildScene = buildScene;
		Time.timeScale = 1f;
		Input.axes = new Vector2 (0, 0);
		Application.LoadLevel (gameLevel);
		Engine.RunFrame (0);
		Engine.RunFrame (0);
	}

	public static void wait(float seconds){
		// Math.Round uses banker's rounding: wait 0.125 gives 2.5 and rounds to 2 frames. Any
		// value under 0.025 s, or a negative one, runs no frame.
		for (int i = 0; i < Math.Round (seconds / frameTime); i++) {
			Engine.RunFrame (frameTime);
		}
	}

	// Presses the button whose handler is the public method of that name on the HUD or the player, then
	// runs the frame that handles the press, and a frame of no time for the Start of a scene it loads.
	public static bool tap(string handler){
		// The HUD is tried first, then each behaviour on objects tagged Player; the first one with
		// a public parameterless method of that name handles the tap.
		List<Component> targets = new List<Component> { Object.FindObjectOfType<MainCameraScript> () };
		targets.AddRange (Array.FindAll (Object.FindObjectsOfType<MonoBehaviour> (), b => b.gameObject.tag == "Player"));
		foreach (Component target in targets) {
			MethodInfo method = target.GetType ().GetMethod (handler, Type.EmptyTypes);
			// Excludes System.Object's own methods such as ToString, so those names are not taken
			// as buttons.
			if (method != null && method.DeclaringType != typeof(object)) {
				method.Invoke (target, null);
				Engine.RunFrame (frameTime);
				Engine.RunFrame (0);
				return true;
			}
		}
		return false;
	}

	public static Image marker(VictimAI victim){
		// Reads VictimAI's private marker field by name, so renaming that field breaks this
		// lookup.
		return (Image)typeof(VictimAI).GetField ("marker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (victim);
	}

	public static string screen(){
		MainCameraScript hud = Object.FindObjectOfType<MainCameraScript> ();
		string texts = "", panels = "", bars = "", arrows = "";
		// The value's type picks the line: Text goes to texts, RectTransform goes to bars as its
		// width with one decimal, and any other component or GameObject that is active in the
		// hierarchy goes to panels. Text and RectTransform are tested first, so they never appear
		// as panels.
		foreach (FieldInfo field in typeof(MainCameraScript).GetFields (BindingFlags.Public | BindingFlags.Instance)) {
			object value = field.GetValue (hud);
			if (value is Text) {
				texts += " " + field.Name + "=\"" + ((Text)value).text + "\"";
			} else if (value is RectTransform) {
				bars += " " + field.Name + "=" + ((RectTransform)value).sizeDelta.x.ToString ("0.0");
			} else if (value is Component && ((Component)value).gameObject.activeInHierarchy
			           || value is GameObject && ((GameObject)value).activeInHierarchy) {
				panels += " " + field.Name;
			}
		}
		for (int i = 0; i < hud.arrows.Length; i++) {
			arrows += hud.arrows [i].activeSelf ? " " + i : "";
		}
		string screen = "texts:" + texts + "\npanels on:" + panels + "\nbars:" + bars + "\narrows:" + arrows
			+ "\nlevel-up effect: " + (GameObject.Find ("levelUpEffect") ? "on" : "off");
		foreach (VictimAI victim in Object.FindObjectsOfType<VictimAI> ()) {
			Image marker = Example.marker (victim);
			screen += "\n" + victim.victimType + " at " + victim.transform.position + " health " + victim.getHealth () + "/" + victim.getMaxHealth ()
				+ " marker " + (marker && marker.gameObject.activeSelf ? marker.gameObject.name + " at " + marker.transform.localPosition + " alpha " + marker.color.a.ToString ("0.00") : "hidden");
		}
		return screen;
	}

	public static void Main(){
		start ();
		Console.WriteLine (screen ());
		string line;
		while ((line = Console.ReadLine ()) != null) {
			// Repeated spaces are dropped, so "move  1   0" still has three words.
			string[] words = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
			float x, z;
			// Invariant culture keeps "0.5" parsing the same on any system locale.
			if (words.Length == 2 && words [0] == "wait" && float.TryParse (words [1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)) {
				wait (x);
			} else if (words.Length == 3 && words [0] == "move" && float.TryParse (words [1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
			           && float.TryParse (words [2], NumberStyles.Float, CultureInfo.InvariantCulture, out z)) {
				Input.axes = new Vector2 (x, z);
			} else if (words.Length != 2 || words [0] != "tap" || !tap (words [1])) {
				Console.WriteLine ("Unknown command: " + line + " (wait S, move X Z, tap NAME)");
				continue;
			}
			// Checked after every accepted command, so a tap whose handler loads level 2 ends the
			// program.
			if (Application.loadedLevel == mainMenuLevel) {
				Console.WriteLine ("Level 2, the main menu, is not part of this project.");
				return;
			}
			Console.WriteLine (screen ());
		}
	}
}
