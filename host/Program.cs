// The start: it does the Unity player's part for GameManger. It builds the scene in code (no scene
// files), calls Awake and Start, runs frames of 1/60 s, turns the commands typed on standard input
// into touches and prints the screen on `look`. Tests build the same scene and send the same commands.
using System;
using System.Globalization;
using System.Linq;
using CompleteProject;
using Facebook.Unity;
using UnityEngine;

public class Program {

	/// <summary>
	/// Every frame the host runs advances time by this step: unscaled time by the full step, and
	/// scaled time by the step times Time.timeScale. At timeScale 0, coroutine waits stop, but
	/// tweens still run because they use unscaled time.
	/// </summary>
	const float frame = 1f / 60f;
	public GameManger game;
	/// <summary>
	/// The next x for Button, counted up across every button the constructor makes: Start gets 0,
	/// Help 1 and so on through NoADS at 6, then Sound at 7. Parents built by Add sit at the
	/// origin, so a button's world x matches its column unless a parent has moved.
	/// </summary>
	int column;

	public static void Main () {
		Program player = new Program ();
		string line;
		// The loop stops at the end of input or once the quit command has set quitting. Either
		// way, Quit then sends the closing messages.
		while (!Application.quitting && (line = Console.ReadLine ()) != null) {
			player.Run (line);
		}
		player.Quit ();
	}

	/// <summary>
	/// One launch: a new scene, then Awake and Start. Buttons on the popups lie in front of the
	/// full-screen Click blocker (z 0), the blocker in front of everything else (z 1 and 2).
	/// </summary>
	public Program () {
		// The engine lists are static. Without these resets, a second Program in the same process,
		// as tests make, would still update and hit the previous scene's objects. These lines give
		// each launch a blank world with default touches, time scale, network and sign-in state.
		GameObject.all.Clear ();
		MonoBehaviour.all.Clear ();
		Input.touches.Clear ();
		Time.timeScale = 1f;
		Application.quitting = false;
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Social.localUser = new LocalUser ();
		FB.IsLoggedIn = false;
		// The game object is created first but woken last: Awake and Start are sent only at the
		// end, once every field below is filled in.
		game = Add ("GameManger", null).AddComponent<GameManger> ();

		game.subCamera = Add ("Camera", null).AddComponent<Camera> ();
		game.cameraPositionTween = new TweenPosition[] { Tween<TweenPosition> (game.subCamera.gameObject, 0.3f), Tween<TweenPosition> (Add ("UICamera", null), 0.3f) };
		game.languageCountry = new string[] { "English", "Korean", "Japanese" };
		game.evaluationTitleName = new string[] { "ratetitle", "storetitle", "mailtitle" };
		game.evaluationGoodName = new string[] { "rategood", "storegood", "mailgood" };
		game.evaluationBadName = new string[] { "ratebad", "storebad", "mailbad" };
		game.color = new Color[] { new Color (1f, 0.45f, 0.45f), new Color (0.35f, 0.6f, 1f) };
		game.colorMaterial = new Material ();
		// Each name becomes an object with an AudioSource, kept in this order. Play prints sound
		// and the name while the listener volume is above 0.
		game.audioPlay = new string[] { "ButtonSound", "JumpSound", "OverSound" }.Select (name => Add (name, null).AddComponent<AudioSource> ()).ToArray ();
		game.inApp = Add ("Purchaser", null).AddComponent<Purchaser> ();

		GameObject start = game.startObject = Add ("StartScreen", null);
		foreach (string name in new string[] { "Start", "Help", "Facebook", "Rank", "Achievement", "Evaluation", "NoADS" }) {
			// These seven buttons grow to 1.2 when pressed. Each sits on its own column at z 2,
			// behind the Click blocker.
			Button (name, start, 2f, true);
		}
		// The Sound button has no scale tween, and its sprite starts as soundon.
		game.soundUI = Sprite (Button ("Sound", start, 2f, false), "soundon");
		GameObject ring = Add ("Ring", start);
		game.ringAlphaTween = Tween<TweenAlpha> (ring, 0.5f);
		game.ringScaleTween = Tween<TweenScale> (ring, 0.5f);

		GameObject hud = Add ("HUD", null);
		Button ("Stop", hud, 2f, true);
		game.gaugeUI = Sprite (Add ("Gauge", hud), "gauge");
		// Each pair has one label on the start screen and one on the HUD with the same name, so
		// look lists both.
		game.scoreText = new UILabel[] { Label ("Score", start), Label ("Score", hud) };
		game.bestText = new UILabel[] { Label ("Best", start), Label ("Best", hud) };
		GameObject pad = Add ("Pad", null);
		Button ("Left", pad, 2f, false);
		Button ("Right", pad, 2f, false);
		game.gameObject = new GameObject[] { pad, hud };

		GameObject hero = Add ("Hero", null);
		game.heroMovePositionTween = Tween<TweenPosition> (hero, 0.1f);
		GameObject heroImage = game.heroImageObject = Add ("HeroImage", hero);
		heroImage.AddComponent<Renderer> ().material = game.colorMaterial;
		game.heroJumpPositionTween = Tween<TweenPosition> (heroImage, 0.1f);
		game.heroRotationTween = Tween<TweenRotation> (heroImage, 0.1f);
		GameObject shadow = Add ("Shadow", heroImage);
		game.shadowAlphaTween = Tween<TweenAlpha> (shadow, 0.1f);
		game.shadowPositionTween = Tween<TweenPosition> (shadow, 0.1f);
		game.shadowScaleTween = Tween<TweenScale> (shadow, 0.1f);

		GameObject stop = game.stopObject = Add ("PausePanel", null);
		Button ("Replay", stop, 2f, true);
		Button ("Home", stop, 2f, true);

		GameObject tutorial = game.tutorialObject = Add ("Tutorial", null);
		// The tutorial's Left and Right share names with the pad's. Press takes the first active
		// one in creation order, so while both are visible, a tap reaches the pad's button.
		Button ("Left", tutorial, 2f, false);
		Button ("Right", tutorial, 2f, false);
		Sprite (game.tutorialImageObject = Add ("TutorialImage", tutorial), "tutorial");
		Sprite (game.tutorialTouchObject = Add ("Hand", tutorial), "hand");
		game.tutorialTouchTransform = game.tutorialTouchObject.transform;
		game.tutorialClearObject = Add ("TutorialClear", tutorial);
		Button ("Clear", game.tutorialClearObject, 2f, true);

		// The blocker at z 1 spans 1000 by 1000, wider than all the columns. While it is shown, a
		// touch on any z-2 button hits it instead, and only the z-0 popup buttons stay in front of
		// it.
		game.clickObject = Button ("Click", null, 1f, false);
		game.clickObject.GetComponent<BoxCollider2D> ().size = new Vector2 (1000f, 1000f);

		GameObject evaluation = game.evaluationObject = Add ("RatingPrompt", null);
		game.evaluationAlphaTween = Tween<TweenAlpha> (evaluation, 0.3f);
		game.evaluationPositionTween = Tween<TweenPosition> (evaluation, 0.3f);
		game.languageEvaluationUI = Sprite (Add ("Title", evaluation), null);
		// Popup sprites start with no name, so look prints an empty sprite name until the game
		// sets one.
		game.languageGoodUI = Sprite (Button ("Good", evaluation, 0f, true), null);
		game.languageBadUI = Sprite (Button ("Bad", evaluation, 0f, true), null);
		game.evaluationCloseObject = Add ("RatingClose", evaluation);
		game.languageCloseUI = Sprite (Button ("Close", game.evaluationCloseObject, 0f, true), null);

		GameObject facebook = game.facebookObject = Add ("FacebookPanel", null);
		game.facebookAlphaTween = Tween<TweenAlpha> (facebook, 0.3f);
		game.facebookPositionTween = Tween<TweenPosition> (facebook, 0.3f);
		// Login has no scale tween. Its own sprite and its child label's sprite are separate
		// fields.
		GameObject login = Button ("Login", facebook, 0f, false);
		game.facebookLogin = Sprite (login, null);
		game.languageFacebookLogin = Sprite (Add ("LoginLabel", login), null);
		game.languageFacebookShare = Sprite (Button ("Share", facebook, 0f, true), null);
		game.languageFacebookRequest = Sprite (Button ("Request", facebook, 0f, true), null);
		game.languageFacebookInvite = Sprite (Button ("Invite", facebook, 0f, true), null);
		Button ("Close", facebook, 0f, true);

		Sprite (game.networkObject = Add ("NetworkPopup", null), "network");
		GameObject exit = game.exitObject = Add ("ExitDialog", null);
		Button ("Yes", exit, 0f, true);
		Button ("No", exit, 0f, true);

		game.gameTransform = Add ("Ground", null).transform;
		game.groundObject = Add ("Tile", null);
		// The tile serves as the pool's prefab. Each copy gets its own clone of this Renderer and
		// of the 0.2 s TweenPosition below, which the pool needs to move and hide tiles.
		game.groundObject.AddComponent<Renderer> ();
		Tween<TweenPosition> (game.groundObject, 0.2f);
		// Objects hidden here, and their children, are skipped by Press, by look and by the
		// per-frame Update until the game shows them.
		foreach (GameObject hidden in new GameObject[] { game.groundObject, stop, tutorial, game.tutorialImageObject, game.clickObject, evaluation, facebook, game.networkObject, exit }) {
			hidden.SetActive (false);
		}

		// SendMessage finds these methods by name, private ones too. Both run in this order before
		// any frame.
		game.SendMessage ("Awake");
		game.SendMessage ("Start");
	}

	GameObject Add (string name, GameObject parent) {
		GameObject item = new GameObject (name);
		item.transform.parent = parent == null ? null : parent.transform;
		return item;
	}

	// Each button has a column of its own, one unit wide, so that lifting over another is a slide off.
	GameObject Button (string name, GameObject parent, float z, bool scale) {
		GameObject button = Add (name, parent);
		// The button takes x from the shared counter, y 0 and the given z. With the default 1 by 1
		// collider, neighbouring buttons meet half a unit from each centre.
		button.transform.localPosition = new Vector3 (column++, 0f, z);
		button.AddComponent<BoxCollider2D> ();
		if (scale) {
			// from stays at 1, so when played forward the button grows from 1 to 1.2 over 0.1 s.
			Tween<TweenScale> (button, 0.1f).to = Vector3.one * 1.2f;
		}
		return button;
	}

	UISprite Sprite (GameObject item, string spriteName) {
		UISprite sprite = item.AddComponent<UISprite> ();
		sprite.spriteName = spriteName;
		return sprite;
	}

	UILabel Label (string name, GameObject parent) {
		return Add (name, parent).AddComponent<UILabel> ();
	}

	T Tween<T> (GameObject item, float duration) where T : UITweener, new () {
		T tween = item.AddComponent<T> ();
		// Tweens start disabled and only get a duration here. Nothing moves until the game resets
		// and plays one.
		tween.duration = duration;
		return tween;
	}

	/// <summary>
	/// One command: tap NAME, down FINGER NAME, up FINGER NAME, back, wait SECONDS, offline, online,
	/// pause, look or quit.
	/// </summary>
	public void Run (string line) {
		// The line is split on single spaces. An empty line falls through to the help text, and a
		// command missing its argument, such as a bare tap, throws IndexOutOfRangeException out of
		// Run.
		string[] word = line.Trim ().Split (' ');
		switch (word [0]) {
		case "tap":
			// Finger 0 touches down for one frame and lifts on the next, two frames in all.
			Press (0, word [1], TouchPhase.Began, TouchPhase.Ended);
			break;
		case "down":
			// down and up each last one frame. The touch list is empty again afterwards, so a
			// finger left down is not reported on later frames.
			Press (int.Parse (word [1]), word [2], TouchPhase.Began);
			break;
		case "up":
			Press (int.Parse (word [1]), word [2], TouchPhase.Ended);
			break;
		case "back":
			// Escape is down for exactly one frame and up on the next, so code checking GetKey
			// sees a single press.
			Input.escape = true;
			MonoBehaviour.Frame (frame);
			Input.escape = false;
			MonoBehaviour.Frame (frame);
			break;
		case "wait":
			// Seconds become a rounded number of frames. wait 0.5 is 0.5 / (1/60) = 30 frames,
			// while wait 0.001 rounds to 0 and runs none. The invariant culture reads the decimal
			// point whatever LANG is.
			for (int a = (int)Math.Round (float.Parse (word [1], CultureInfo.InvariantCulture) / frame); a > 0; a--) {
				MonoBehaviour.Frame (frame);
			}
			break;
		case "offline":
			Application.internetReachability = NetworkReachability.NotReachable;
			break;
		case "online":
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			break;
		case "pause":
			// The pause is followed at once by the resume, with no frame between them.
			game.SendMessage ("OnApplicationPause", true);
			game.SendMessage ("OnApplicationPause", false);
			break;
		case "look":
			Look ();
			break;
		case "quit":
			// This only sets quitting, and Main reads no more lines after it.
			Application.Quit ();
			break;
		default:
			Console.WriteLine ("commands: tap NAME, down FINGER NAME, up FINGER NAME, back, wait SECONDS, offline, online, pause, look, quit");
			break;
		}
	}

	// A finger touches or leaves the active button NAME, each phase for one frame.
	void Press (int finger, string name, params TouchPhase[] phases) {
		// The first match in creation order among objects that have a collider and are active
		// along with their parents. A hidden button is reported as not on the screen.
		GameObject button = GameObject.all.FirstOrDefault (o => o.name == name && o.activeInHierarchy && o.GetComponent<BoxCollider2D> () != null);
		if (button == null) {
			Console.WriteLine (name + " is not on the screen");
			return;
		}
		foreach (TouchPhase phase in phases) {
			// The touch lands at the button's world centre, with z dropped. Physics2D.Raycast
			// picks the lowest z there, so while the Click blocker is shown, the centre of a z-2
			// button hits the blocker.
			Input.touches.Add (new Touch { fingerId = finger, phase = phase, position = button.transform.position });
			MonoBehaviour.Frame (frame);
			Input.touches.Clear ();
		}
	}

	// Every active object, the tiles last from the bottom of the stair up.
	void Look () {
		Console.WriteLine ("background " + game.subCamera.backgroundColor + ", volume " + AudioListener.volume);
		// OrderBy is stable. Every non-tile shares the key float.MinValue and keeps creation
		// order, then tiles follow by world y, so tiles at y 2, 0 and 1 print as 0, 1, 2.
		foreach (GameObject item in GameObject.all.Where (o => o.activeInHierarchy).OrderBy (o => o.name == "Tile" ? o.transform.position.y : float.MinValue)) {
			string text = item.name;
			UISprite sprite = item.GetComponent<UISprite> ();
			if (sprite != null) {
				// Fill is shown only below 1, for example fill 0.50 for a half-full gauge.
				text += " sprite " + sprite.spriteName + (sprite.fillAmount < 1f ? " fill " + sprite.fillAmount.ToString ("F2", CultureInfo.InvariantCulture) : "");
			}
			if (item.GetComponent<UILabel> () != null) {
				text += " text " + item.GetComponent<UILabel> ().text;
			}
			if (item.GetComponent<Renderer> () != null) {
				text += " colour " + item.GetComponent<Renderer> ().material.color;
			}
			// Scale is shown only when x differs from 1, as it does while a pressed button's tween
			// runs.
			if (item.transform.localScale.x != 1f) {
				text += " scale " + item.transform.localScale.x.ToString ("F2", CultureInfo.InvariantCulture);
			}
			Console.WriteLine (text + " at " + item.transform.position);
		}
	}

	// The end of a run: OnApplicationQuit, then OnDestroy.
	public void Quit () {
		// The game hears quit before destroy, whether the run ended by the quit command or by the
		// end of input.
		game.SendMessage ("OnApplicationQuit");
		game.SendMessage ("OnDestroy");
	}
}
