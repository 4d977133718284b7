/*
 * Runs a stair-hopping game from one component: it loads saved settings and records, drives every
 * menu and popup from touch input, builds the staircase from pooled ground pieces and tracks
 * score, best score, ads and social services. Update passes touch presses to ClickPosProc and
 * releases to ClickPosProcUp, which act on the name of the 2D collider under the finger; Left and
 * Right presses go to Jump. A round is a coroutine chain: GameReady, then GamePlay, which sets the
 * Ready state, then the first Jump starts GaugeMove, then GameOver, then GameReset. The static
 * GameState gates input, and the static StringBuilder is shared scratch that every user clears
 * before building a sprite name.
 */
using UnityEngine;
using Facebook.Unity;
using GooglePlayGames;
using System.Collections;
using UnityEngine.Advertisements;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;

public class GameManger : MonoBehaviour {

	/// <summary>
	/// Start shows the menu, Ready means the stairs are built and the game waits for the first
	/// jump, and Game is active play. Time marks a running transition coroutine, during which the
	/// Start and Stop buttons and the back key are ignored.
	/// </summary>
	public enum GameState {
		Start = 0,
		Ready = 1,
		Game = 2,
		Time = 3,
	}

	public Camera subCamera;

	public string[] languageCountry;

	public string[] evaluationTitleName;
	public string[] evaluationGoodName;
	public string[] evaluationBadName;

	public UISprite languageEvaluationUI;
	public UISprite languageGoodUI;
	public UISprite languageBadUI;
	public UISprite languageCloseUI;
	public UISprite facebookLogin;
	public UISprite languageFacebookShare;
	public UISprite languageFacebookRequest;
	public UISprite languageFacebookInvite;
	public UISprite languageFacebookLogin;
	public UISprite soundUI;
	public UISprite gaugeUI;
	public UILabel[] scoreText;
	public UILabel[] bestText;
	public Material colorMaterial;
	public GameObject groundObject;
	public GameObject clickObject;
	public GameObject networkObject;
	public GameObject exitObject;
	public GameObject evaluationObject;
	public GameObject evaluationCloseObject;
	public GameObject facebookObject;
	public GameObject startObject;
	public GameObject stopObject;
	public GameObject tutorialObject;
	public GameObject tutorialImageObject;
	public GameObject tutorialTouchObject;
	public GameObject tutorialClearObject;
	public GameObject heroImageObject;
	/// <summary>
	/// Entries 0 and 1 are shown and hidden together by GameObjectActive. The back key treats an
	/// active entry 1 as a round in progress.
	/// </summary>
	public GameObject[] gameObject;
	public Transform tutorialTouchTransform;
	public Transform gameTransform;
	public TweenAlpha evaluationAlphaTween;
	public TweenAlpha facebookAlphaTween;
	public TweenAlpha ringAlphaTween;
	public TweenAlpha shadowAlphaTween;
	public TweenPosition evaluationPositionTween;
	public TweenPosition facebookPositionTween;
	public TweenPosition heroMovePositionTween;
	public TweenPosition heroJumpPositionTween;
	public TweenPosition shadowPositionTween;
	public TweenPosition[] cameraPositionTween;
	public TweenRotation heroRotationTween;
	public TweenScale ringScaleTween;
	public TweenScale shadowScaleTween;
	public AudioSource[] audioPlay;
	public Color[] color;

	/// <summary>
	/// Static, so the state is shared by every instance of this component.
	/// </summary>
	private static GameState GS;

	private bool soundEffect = true;
	private bool backButtonDown;
	private bool evaluationBool;
	/// <summary>
	/// Rating popup stage: 0 is the first question, 1 follows a Good answer and 2 follows a Bad
	/// answer. The evaluation name arrays need an entry for each of these stages.
	/// </summary>
	private int evaluationNumber;
	private int languageNumber;
	private int score;
	private int best;
	private int nowScore;
	/// <summary>
	/// Counts consecutive steps that keep the previous color. Once it reaches 4, GroundShow forces
	/// a color change, so at most four same-color steps follow a change.
	/// </summary>
	private int groundNumberSame;
	/// <summary>
	/// Same count for the sideways direction: the direction is forced to flip after four steps
	/// without a flip.
	/// </summary>
	private int groundXSame;
	/// <summary>
	/// Index into color, always 0 or 1.
	/// </summary>
	private int groundColor;
	/// <summary>
	/// Game overs since the last ad. It is saved, so the count carries across sessions.
	/// </summary>
	private int overNumber;
	private float groundX;
	/// <summary>
	/// Gauge fill from 0 to 1. GaugeMove drains it, and each correct jump adds 0.1 up to a cap of
	/// 1.
	/// </summary>
	private float gaugeTimer;
	/// <summary>
	/// Tick interval shared by the fade, gradient and gauge coroutines.
	/// </summary>
	private float waitForSeconds = 0.03f;
	/// <summary>
	/// Where the next step is placed. Each step moves it by plus or minus 0.71 in x, 0.4 in y and
	/// 0.71 in z.
	/// </summary>
	private Vector3 groundVector;
	private RaycastHit2D hit;
	private UISprite buttonUI;
	/// <summary>
	/// Press tracking uses parallel lists. touchList, numberTrueList and touchHitList hold one
	/// entry per held finger, in press order. numberTrueList marks TweenScale buttons (true) and
	/// sprite buttons (false). buttonScaleList holds only the TweenScale presses, and buttonUIList
	/// and buttonNameList hold only the sprite presses, each in their own order.
	/// </summary>
	private List<int> touchList = new List<int>();
	private List<int> groundNumberList = new List<int>();
	private List<bool> numberTrueList = new List<bool>();
	private List<string> buttonNameList = new List<string>();
	private List<GameObject> groundList = new List<GameObject>();
	private List<UISprite> buttonUIList = new List<UISprite>();
	private List<TweenScale> buttonScaleList = new List<TweenScale>();
	private List<RaycastHit2D> touchHitList = new List<RaycastHit2D>();

	public CompleteProject.Purchaser inApp;
	/// <summary>
	/// Shared scratch buffer. Every method clears it before building a name, so it must not be used
	/// by two builds at once.
	/// </summary>
	public static System.Text.StringBuilder stringSum = new System.Text.StringBuilder();
	private static ObjectPool objectPool = new ObjectPool();

	// Admob
	public admob.Admob admob;

	void Awake() {

		// GetInt returns 0 when the key is missing, so only the first launch wipes all saved data.
		// The flag then keeps later launches from wiping it.
		if (PlayerPrefs.GetInt ("Reset").Equals (0)) {
			PlayerPrefs.DeleteAll ();
			PlayerPrefs.SetInt ("Reset", 1);
		}

		Application.targetFrameRate = 60;
		Application.runInBackground = true;
		useGUILayout = false;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesPlatform.Activate ();
		FB.Init(null,null);
		if (Advertisement.isSupported) {
			Advertisement.Initialize ("UNITY_ADS_GAME_ID", false);
		}

		// Admob
		admob = global::admob.Admob.Instance ();
		// The handler is subscribed before init, so close events are caught from the first ad
		// onward.
		admob.interstitialEventHandler += onInterstitialEvent;
		admob.initAdmob(
			"ADMOB_BANNER_UNIT_ID",
			"ADMOB_INTERSTITIAL_UNIT_ID"
		);
		// Preloads an interstitial so GameOver can show one without waiting.
		admob.loadInterstitial ();
	}

	void Start () {

		// Missing keys read as 0. A missing or unparsable evaluationBool string makes TryParse
		// yield false.
		score = PlayerPrefs.GetInt ("score");
		best = PlayerPrefs.GetInt ("best");
		overNumber = PlayerPrefs.GetInt ("overNumber");
		bool.TryParse (PlayerPrefs.GetString ("evaluationBool"), out evaluationBool);
		// First run only: languageNumber becomes the index of the languageCountry entry equal to
		// the system language name. If nothing matches, or the array is empty, it stays 0.
		if (PlayerPrefs.GetInt ("gameIntroNumber").Equals (0)) {
			PlayerPrefs.SetInt ("gameIntroNumber", 1);
			for (int a = 0; a < languageCountry.Length; a++) {
				if (Application.systemLanguage.ToString ().Equals (languageCountry [a])) {
					languageNumber = a;
					break;
				} else {
					languageNumber = 0;
				}
			}
			PlayerPrefs.SetInt ("languageNumber", languageNumber);
			PlayerPrefs.SetString ("soundEffect", soundEffect.ToString ());
		} else {
			languageNumber = PlayerPrefs.GetInt ("languageNumber");
			// If the saved text does not parse, TryParse sets soundEffect to false.
			bool.TryParse (PlayerPrefs.GetString ("soundEffect"), out soundEffect);
		}
		if (soundEffect) {
			soundUI.spriteName = "soundon";
			AudioListener.volume = 2f;
		} else {
			soundUI.spriteName = "soundoff";
			AudioListener.volume = 0f;
		}
		OnInitComplete ();

		// Hands the template, material and parent to the pool. The fields are then nulled, so
		// later code reaches ground pieces only through objectPool.
		objectPool.Create (groundObject, 12, colorMaterial, gameTransform);
		groundObject = null;
		gameTransform = null;

		// Sign-in is attempted only when online and not already signed in. The callback reports
		// scores whatever the success flag says.
		if (Application.internetReachability != NetworkReachability.NotReachable) {
			if (!Social.localUser.authenticated) {
				Social.localUser.Authenticate ((bool success) => {
					GameService ();
				});
			}
		}
		UnityEngine.Analytics.Analytics.CustomEvent ("GameIntro", new Dictionary<string, object> {});
		// Ends startup on the menu, with the best score shown and the last score counting up.
		GameReset ();
	}

	/// <summary>
	/// Opens the rating popup at its first question, with clickObject shown as well.
	/// </summary>
	void EvaluationReset() {
		clickObject.SetActive (true);
		evaluationObject.SetActive (true);
		evaluationCloseObject.SetActive (true);
		evaluationAlphaTween.ResetToBeginning ();
		evaluationAlphaTween.PlayForward ();
		evaluationPositionTween.ResetToBeginning ();
		evaluationPositionTween.PlayForward ();
		evaluationNumber = 0;
		EvaluationLanguage ();
	}

	/// <summary>
	/// Builds each sprite name as a stage prefix followed by the language number. If the title
	/// entry were "title" and languageNumber were 2, the result would be "title2". Replace then
	/// swaps only the prefix to get the Good name and then the Bad name, keeping the digits.
	/// </summary>
	void EvaluationLanguage() {
		stringSum.Remove (0, stringSum.Length);
		stringSum.Append (evaluationTitleName [evaluationNumber]);
		stringSum.Append (languageNumber);
		languageEvaluationUI.spriteName = stringSum.ToString ();
		stringSum.Replace (evaluationTitleName [evaluationNumber], evaluationGoodName [evaluationNumber]);
		languageGoodUI.spriteName = stringSum.ToString ();
		stringSum.Replace (evaluationGoodName [evaluationNumber], evaluationBadName [evaluationNumber]);
		languageBadUI.spriteName = stringSum.ToString ();
	}

	/// <summary>
	/// Chains prefix swaps on one buffer. For language 1 this gives ask1, invite1, request1,
	/// share1, and then login1 or logout1 depending on whether the user is logged in to Facebook.
	/// </summary>
	void OnInitComplete() {
		stringSum.Remove (0, stringSum.Length);
		stringSum.Append ("ask");
		stringSum.Append (languageNumber);
		languageCloseUI.spriteName = stringSum.ToString ();
		stringSum.Replace ("ask", "invite");
		languageFacebookInvite.spriteName = stringSum.ToString ();
		stringSum.Replace ("invite", "request");
		languageFacebookRequest.spriteName = stringSum.ToString ();
		stringSum.Replace ("request", "share");
		languageFacebookShare.spriteName = stringSum.ToString ();
		if (FB.IsLoggedIn) {
			facebookLogin.spriteName = "logout";
		} else {
			facebookLogin.spriteName = "login";
		}
		stringSum.Replace ("share", facebookLogin.spriteName);
		languageFacebookLogin.spriteName = stringSum.ToString ();
	}

	// Admob
	private void onInterstitialEvent(string eventName, string msg) {
		// After an interstitial closes, another is loaded so one is ready for the next fifth game
		// over.
		if (eventName.Equals (global::admob.AdmobEvent.onAdClosed)) {
			admob.loadInterstitial ();
		}
	}

	/// <summary>
	/// Facebook login callback. Only a successful login changes the sprites; a canceled or failed
	/// login leaves the login sprites as they were.
	/// </summary>
	void HandleResult(IResult result) {
		if (FB.IsLoggedIn) {
			stringSum.Remove(0, stringSum.Length);
			stringSum.Append("logout");
			stringSum.Append(languageNumber);
			languageFacebookLogin.spriteName = stringSum.ToString();
			facebookLogin.spriteName = "logout";
		}
	}

	/// <summary>
	/// Appends one step. Its groundNumberList value is 0 when the color stays the same and 1 when
	/// it changes, which Jump compares with the pressed side (0 is Left, 1 is Right). The very
	/// first step is always 0 and keeps color 0.
	/// </summary>
	void GroundShow() {
		if (groundNumberList.Count.Equals (0)) {
			groundNumberList.Add (0);
		} else if (Random.Range (0, 3).Equals (0) || groundNumberSame >= 4) {
			if (groundColor.Equals (0)) {
				groundColor = 1;
			} else {
				groundColor = 0;
			}
			groundNumberSame = 0;
			groundNumberList.Add (1);
		} else {
			groundNumberSame++;
			groundNumberList.Add (0);
		}
		groundList.Add (objectPool.NewItem (groundVector, color[groundColor]));
		// GroundAlpha picks its direction from the material's current alpha. This fade-in
		// therefore needs NewItem to return a material at alpha 0; otherwise GroundAlpha would
		// remove the oldest step.
		StartCoroutine ("GroundAlpha", objectPool.MaterialReturn (groundList[groundList.Count - 1]));
		// The sideways direction is chosen separately from the color, with the same one-in-three
		// chance and the same four-step limit.
		if (Random.Range (0, 3).Equals (0) || groundXSame >= 4) {
			groundX *= -1f;
			groundXSame = 0;
		} else {
			groundXSame++;
		}
		groundVector.x += groundX;
		groundVector.y += 0.4f;
		groundVector.z += 0.71f;
	}

	/// <summary>
	/// number is 0 for Left and 1 for Right. The jump is correct when it equals the next step's
	/// entry in groundNumberList.
	/// </summary>
	void Jump(int number) {
		// The first press after the stairs are built starts the round. The gauge does not run
		// during the tutorial.
		if (GS.Equals (GameState.Ready)) {
			if (!tutorialObject.activeSelf) {
				StartCoroutine ("GaugeMove");
			}
			GS = GameState.Game;
		}
		if (GS.Equals (GameState.Game)) {
			// Once the tutorial's clear screen is up, presses are ignored.
			if (!tutorialObject.activeSelf || !tutorialClearObject.activeSelf) {
				// A press is ignored while the previous hop animation is still running.
				if (!heroMovePositionTween.enabled) {
					// In the tutorial only correct presses hop. In the game a wrong press also
					// hops, and then ends the round.
					if (!tutorialObject.activeSelf || groundNumberList[1].Equals(number)) {
						heroMovePositionTween.from = groundList[0].transform.position;
						heroMovePositionTween.to = groundList[1].transform.position;
						heroMovePositionTween.ResetToBeginning ();
						heroMovePositionTween.PlayForward ();
						heroJumpPositionTween.ResetToBeginning ();
						heroJumpPositionTween.PlayForward ();
						shadowPositionTween.ResetToBeginning ();
						shadowPositionTween.PlayForward ();
						shadowScaleTween.ResetToBeginning ();
						shadowScaleTween.PlayForward ();
						audioPlay [1].Play ();
						if (groundNumberList [1].Equals (number)) {
							objectPool.TweenDown (groundList [0]);
							// StartCoroutine runs GroundAlpha up to its first yield at once.
							// Because the old step is fully opaque, GroundAlpha has already
							// removed it from both lists here, and the next target is now at index
							// 1.
							StartCoroutine ("GroundAlpha", objectPool.MaterialReturn (groundList [0]));
							if (!tutorialObject.activeSelf) {
								GroundShow ();
								nowScore++;
								scoreText [1].text = nowScore.ToString ();
								// Each correct jump refills the gauge by 0.1. gaugeSpeed grows by
								// 0.4% per jump from 0.006, and it passes 0.0147 on about the
								// 225th jump, after which it stops growing.
								gaugeTimer += 0.1f;
								if (gaugeTimer > 1f) {
									gaugeTimer = 1f;
								}
								if (gaugeSpeed < 0.0147f) {
									gaugeSpeed *= 1.004f;
								}
							} else if (groundList.Count.Equals (1)) {
								tutorialClearObject.SetActive (true);
								tutorialTouchObject.SetActive (false);
							} else if (groundNumberList [1].Equals (0)) {
								// Moves the hint finger to the side the next step needs.
								tutorialTouchTransform.localPosition = Vector3.left * 250f + Vector3.down * 600f;
							} else {
								tutorialTouchTransform.localPosition = Vector3.right * 250f + Vector3.down * 600f;
							}
						} else if (!tutorialObject.activeSelf) {
							StartCoroutine ("GameOver");
						}
						// A Right press switches the shared material between the two colors, so
						// the displayed color follows the color changes of the steps.
						if (number.Equals (1)) {
							if (colorMaterial.color.Equals (color [0])) {
								colorMaterial.color = color [1];
							} else {
								colorMaterial.color = color [0];
							}
							heroRotationTween.ResetToBeginning ();
							heroRotationTween.PlayForward ();
						}
					}
				}
			}
		}
	}

	void GameReset() {
		GS = GameState.Start;
		// Stops every coroutine on this component, including the gauge and any fades still
		// running.
		StopAllCoroutines ();
		startObject.SetActive (true);
		tutorialObject.SetActive (false);

		GameObjectActive (false);
		ringAlphaTween.ResetToBeginning ();
		ringAlphaTween.enabled = false;
		ringScaleTween.ResetToBeginning ();
		ringScaleTween.enabled = false;
		stringSum.Remove (0, stringSum.Length);
		// The best score is shown as "B " followed by the number, for example "B 42".
		stringSum.Append ("B ");
		stringSum.Append (best.ToString ());
		bestText [0].text = stringSum.ToString ();
		bestText [1].text = stringSum.ToString ();
		StartCoroutine ("ScoreUpAction");
	}

	void Tutorial() {
		// Marks the tutorial as seen, so GameReady goes straight to play from now on.
		PlayerPrefs.SetInt ("Tutorial", 1);
		tutorialObject.SetActive (true);
		tutorialImageObject.SetActive (true);
		tutorialTouchObject.SetActive (false);
		tutorialClearObject.SetActive (false);
	}

	void GameObjectActive(bool active) {
		gameObject[0].SetActive (active);
		gameObject[1].SetActive (active);
		heroImageObject.SetActive (active);
	}

	void Stop() {
		// A time scale of 0 freezes the WaitForSeconds coroutines and anything else driven by
		// scaled time until Replay or Home sets it back to 1.
		Time.timeScale = 0;
		GameObjectActive (false);
		stopObject.SetActive (true);
	}

	void Replay() {
		Time.timeScale = 1f;
		GameObjectActive (true);
		stopObject.SetActive (false);
	}

	void Update () {

		// Only the Began and Ended touch phases are handled; other phases are not passed on.
		if (Input.touchCount > 0) {
			for (int a = 0; a < Input.touchCount; a++) {
				Touch touch = Input.GetTouch (a);
				if (touch.phase.Equals (TouchPhase.Began)) {
					ClickPosProc (touch);
				} else if (touch.phase.Equals (TouchPhase.Ended)) {
					ClickPosProcUp (touch);
				}
			}
		}

		if (Application.platform.Equals (RuntimePlatform.Android)) {
			if (!evaluationObject.activeSelf) {
				// GetKey reports a held key, so backButtonDown makes each press act only once. The
				// flag clears when the key is released.
				if (Input.GetKey (KeyCode.Escape)) {
					if (!backButtonDown && !GS.Equals (GameState.Time)) {
						backButtonDown = true;
						// Closes the topmost layer in priority order: network popup, Facebook
						// popup, a running game (which pauses), a paused game (which resumes), and
						// otherwise the exit dialog toggles. clickObject stays on only when the
						// exit dialog is left open.
						bool active = false;
						if (networkObject.activeSelf) {
							networkObject.SetActive (active);
						} else if (facebookObject.activeSelf) {
							facebookObject.SetActive (active);
						} else if (gameObject[1].activeSelf) {
							Stop ();
						} else if (stopObject.activeSelf) {
							Replay ();
						} else {
							exitObject.SetActive (!exitObject.activeSelf);
							active = exitObject.activeSelf;
						}
						clickObject.SetActive (active);
					}
				} else {
					if (backButtonDown) {
						backButtonDown = false;
					}
				}
			}
		}
	}

	void ClickPosProc(Touch touch) {
		Vector3 clickPos = subCamera.ScreenToWorldPoint (touch.position);

		// Subtracting a zero direction makes the raycast a point test at the touched world
		// position.
		hit = Physics2D.Raycast(clickPos, Vector2.zero);
		Transform touchObject = hit.transform;
		if (touchObject != null) {
			if (tutorialImageObject.activeSelf) {
				tutorialImageObject.SetActive (false);
				tutorialTouchObject.SetActive (true);
				// A fixed seed makes the tutorial staircase the same every time.
				Random.InitState (0);
				StartCoroutine ("GamePlay");
				tutorialTouchTransform.localPosition = Vector3.left * 250f + Vector3.down * 600f;
			} else if (touchObject.name.Equals ("Left")) {
				Jump (0);
			} else if (touchObject.name.Equals ("Right")) {
				Jump (1);
			} else if (touchObject.name.Equals ("Click")) {
				if (networkObject.activeSelf) {
					clickObject.SetActive (false);
					networkObject.SetActive (false);
				}
			} else {
				// A button with a TweenScale is pressed in by its tween. A second press on the
				// same held button is ignored.
				TweenScale button = touchObject.GetComponent<TweenScale> ();
				if (button != null) {
					if (!buttonScaleList.Contains (button)) {
						button.PlayForward ();
						buttonScaleList.Add (button);
						numberTrueList.Add (true);
						touchList.Add (touch.fingerId);
						touchHitList.Add (hit);
						audioPlay [0].Play ();
					}
				} else {
					buttonUI = touchObject.GetComponent<UISprite> ();
					if (buttonUI != null) {
						if (!buttonUIList.Contains(buttonUI)) {
							buttonNameList.Add (buttonUI.spriteName);
							stringSum.Remove (0, stringSum.Length);
							// A sprite button shows its pressed look by toggling a "Click" suffix:
							// "sound" becomes "soundClick", and a name that already contains
							// "Click" has it removed. The original name is stored so the release
							// can restore it.
							if (buttonNameList [buttonNameList.Count - 1].Contains ("Click")) {
								stringSum.Append (buttonNameList [buttonNameList.Count - 1].Replace ("Click", string.Empty));
							} else {
								stringSum.Append (buttonNameList [buttonNameList.Count - 1]);
								stringSum.Append ("Click");
							}
							buttonUI.spriteName = stringSum.ToString ();
							buttonUIList.Add (buttonUI);
							numberTrueList.Add (false);
							touchList.Add (touch.fingerId);
							touchHitList.Add (hit);
							audioPlay [0].Play ();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Handles only fingers registered at press time. Button actions run on release.
	/// </summary>
	void ClickPosProcUp(Touch touch) {
		if (touchList.Contains(touch.fingerId)) {
			int number = touchList.IndexOf (touch.fingerId);
			int buttonNumber = 0;
			// The button's position in its own list is the count of earlier held presses of the
			// same kind. With press kinds [true, false, true], releasing index 2 gives one earlier
			// true, so buttonScaleList[1] is used.
			if (numberTrueList [number]) {
				for (int a = 0; a < number; a++) {
					if (numberTrueList [a]) {
						buttonNumber++;
					}
				}
				buttonScaleList[buttonNumber].ResetToBeginning();
				buttonScaleList[buttonNumber].enabled = false;
				buttonScaleList.RemoveAt (buttonNumber);
			} else {
				for (int a = 0; a < number; a++) {
					if (!numberTrueList [a]) {
						buttonNumber++;
					}
				}
				buttonUIList[buttonNumber].spriteName = buttonNameList [buttonNumber];
				buttonUIList.RemoveAt (buttonNumber);
				buttonNameList.RemoveAt (buttonNumber);
			}
			Vector3 clickPos = subCamera.ScreenToWorldPoint (touch.position);
			hit = Physics2D.Raycast(clickPos, Vector2.zero);
			Transform touchObject = hit.transform;
			if (touchObject != null) {
				string objectName = touchObject.name;
				// The action fires only if the release lands within 0.2 world units of the press
				// point and on the same collider, so sliding off a button cancels it.
				if (Vector3.Distance (touchHitList [number].point, hit.point) < 0.2f) {
					if (touchHitList [number].transform.Equals (hit.transform)) {
						// Open popups take priority: the exit dialog first, then the rating popup,
						// then the Facebook panel, and only then the main buttons.
						if (exitObject.activeSelf) {
							if (objectName.Equals ("Yes")) {
								Application.Quit ();
							} else if (objectName.Equals ("No")) {
								clickObject.SetActive (false);
								exitObject.SetActive (false);
							}
						} else if (evaluationObject.activeSelf) {
							// At the first question, Good and Bad move to stage 1 or 2 and hide
							// the close button. At stage 1, Good opens the store page. At stage 2,
							// Good opens an email draft, and Bad at any later stage just closes
							// the popup.
							if (objectName.Equals ("Good")) {
								if (evaluationNumber.Equals (0)) {
									evaluationNumber = 1;
									evaluationCloseObject.SetActive (false);
								} else if (evaluationNumber.Equals (1)) {
									Application.OpenURL ("market://details?id=com.example.zigzagstair");
									clickObject.SetActive (false);
									evaluationObject.SetActive (false);
								} else {
									Application.OpenURL ("mailto:support@zigzagstair.example");
									clickObject.SetActive (false);
									evaluationObject.SetActive (false);
								}
							} else if (objectName.Equals ("Bad")) {
								if (evaluationNumber.Equals (0)) {
									evaluationNumber = 2;
									evaluationCloseObject.SetActive (false);
								} else {
									clickObject.SetActive (false);
									evaluationObject.SetActive (false);
								}
							} else if (objectName.Equals ("Close")) {
								clickObject.SetActive (false);
								evaluationObject.SetActive (false);
							}
							// Refreshes the sprites for whatever stage is now set, including after
							// the popup closes.
							EvaluationLanguage ();
						} else if (facebookObject.activeSelf) {
							if (objectName.Equals ("Login")) {
								if (!FB.IsLoggedIn) {
									// Login is asynchronous; HandleResult updates the sprites.
									// Logout updates them immediately below.
									FB.LogInWithReadPermissions(new List<string>(){"public_profile", "email", "user_friends"}, HandleResult);
								} else {
									FB.LogOut();
									facebookLogin.spriteName = "login";
									stringSum.Remove(0, stringSum.Length);
									stringSum.Append(facebookLogin.spriteName);
									stringSum.Append(languageNumber);
									languageFacebookLogin.spriteName = stringSum.ToString();
								}
							} else if (objectName.Equals ("Share")) {
								FB.ShareLink(new System.Uri("https://zigzagstair.example/"));
							} else if (objectName.Equals ("Request")) {
								FB.AppRequest("Come play ZigZag Stair!");
							} else if (objectName.Equals ("Invite")) {
								FB.Mobile.AppInvite(new System.Uri("https://zigzagstair.example/invite"));
							} else if (objectName.Equals ("Close")) {
								clickObject.SetActive (false);
								facebookObject.SetActive (false);
							}
						} else {
							// clickObject is shown first, so the network popup or Facebook panel
							// opens with it. If the SDK is not initialized yet, init is retried
							// and the network popup is shown for this tap.
							if (objectName.Equals ("Facebook")) {
								clickObject.SetActive (true);
								if (Application.internetReachability != NetworkReachability.NotReachable) {
									if (FB.IsInitialized) {
										facebookObject.SetActive (true);
										facebookAlphaTween.ResetToBeginning ();
										facebookAlphaTween.PlayForward ();
										facebookPositionTween.ResetToBeginning ();
										facebookPositionTween.PlayForward ();
									} else {
										FB.Init(null,null);
										networkObject.SetActive(true);
									}
								} else {
									networkObject.SetActive(true);
								}
							} else if (objectName.Equals ("Rank")) {
								if (Application.internetReachability != NetworkReachability.NotReachable) {
									if (Social.localUser.authenticated) {
										Social.ShowLeaderboardUI ();
									} else {
										// After sign-in the scores are reported and the board is
										// shown, whatever the success flag says.
										Social.localUser.Authenticate ((bool success) => {
											GameService ();
											Social.ShowLeaderboardUI ();
										});
									}
								} else {
									clickObject.SetActive (true);
									networkObject.SetActive (true);
								}
							} else if (objectName.Equals ("Achievement")) {
								if (Application.internetReachability != NetworkReachability.NotReachable) {
									if (Social.localUser.authenticated) {
										Social.ShowAchievementsUI ();
									} else {
										Social.localUser.Authenticate ((bool success) => {
											GameService ();
											Social.ShowAchievementsUI ();
										});
									}
								} else {
									clickObject.SetActive (true);
									networkObject.SetActive (true);
								}
							} else if (objectName.Equals ("Evaluation")) {
								EvaluationReset ();
							} else if (objectName.Equals ("NoADS")) {
								if (Application.internetReachability != NetworkReachability.NotReachable) {
									inApp.BuyNonConsumable ();
								} else {
									clickObject.SetActive (true);
									networkObject.SetActive (true);
								}
							} else if (objectName.Equals ("Sound")) {
								soundEffect = !soundEffect;
								if (soundEffect) {
									soundUI.spriteName = "soundon";
									AudioListener.volume = 2f;
								} else {
									soundUI.spriteName = "soundoff";
									AudioListener.volume = 0f;
								}
								PlayerPrefs.SetString ("soundEffect", soundEffect.ToString ());
							} else if (objectName.Equals ("Start")) {
								// Ignored during a transition, so repeated taps cannot start
								// GameReady twice.
								if (!GS.Equals (GameState.Time)) {
									StartCoroutine ("GameReady");
								}
							} else if (objectName.Equals ("Help")) {
								startObject.SetActive (false);
								Tutorial ();
							} else if (objectName.Equals ("Stop")) {
								if (!GS.Equals (GameState.Time)) {
									Stop ();
								}
							} else if (objectName.Equals ("Replay")) {
								Replay ();
							} else if (objectName.Equals ("Home")) {
								// The time scale must be restored before GameReset, or a game left
								// paused would stay frozen.
								Time.timeScale = 1f;
								stopObject.SetActive (false);
								GameReset ();
							} else if (objectName.Equals ("Clear")) {
								tutorialObject.SetActive (false);
								gameObject[0].SetActive (true);
								// GamePlay rebuilds the staircase from scratch for the real game.
								StartCoroutine ("GamePlay");
							}
						}
					}
				}
			}
			// The tracking entries are removed only after all the lookups above, so index number
			// stays valid for the whole method.
			numberTrueList.RemoveAt (number);
			touchList.RemoveAt (number);
			touchHitList.RemoveAt (number);
		}
	}

	/// <summary>
	/// Reports the best score to the leaderboard and marks every achievement whose threshold it has
	/// reached. With best 120, the 10, 50 and 100 achievements are reported. Results are ignored,
	/// and already-earned ones are reported again on every call.
	/// </summary>
	void GameService() {
		Social.ReportScore (best, "LEADERBOARD_ID", (bool success) => {

		});
		if (best >= 10) {
			Social.ReportProgress ("ACHIEVEMENT_ID_10", 100.0f, (bool success) => {

			});
		}
		if (best >= 50) {
			Social.ReportProgress ("ACHIEVEMENT_ID_50", 100.0f, (bool success) => {

			});
		}
		if (best >= 100) {
			Social.ReportProgress ("ACHIEVEMENT_ID_100", 100.0f, (bool success) => {

			});
		}
		if (best >= 150) {
			Social.ReportProgress ("ACHIEVEMENT_ID_150", 100.0f, (bool success) => {

			});
		}
		if (best >= 200) {
			Social.ReportProgress ("ACHIEVEMENT_ID_200", 100.0f, (bool success) => {

			});
		}
		if (best >= 250) {
			Social.ReportProgress ("ACHIEVEMENT_ID_250", 100.0f, (bool success) => {

			});
		}
		if (best >= 300) {
			Social.ReportProgress ("ACHIEVEMENT_ID_300", 100.0f, (bool success) => {

			});
		}
		if (best >= 350) {
			Social.ReportProgress ("ACHIEVEMENT_ID_350", 100.0f, (bool success) => {

			});
		}
	}

	void OnDestroy() {
		objectPool.Dispose ();
	}

	void OnApplicationQuit() {
		LocalNotificationPush ();
	}

	/// <summary>
	/// home is true when the app goes to the background, and only then is the reminder scheduled.
	/// </summary>
	void OnApplicationPause(bool home) {
		if (home) {
			LocalNotificationPush ();
		}
	}

	void LocalNotificationPush() {
		// Schedules a reminder under id 1, both on quit and when the app goes to the background.
		LocalNotification.SendNotification (1, 28000, "ZigZag Stair", "Come play ZigZag Stair!!", new Color32 (255, 68, 68, 255), true, true, true, string.Empty, LocalNotification.NotificationExecuteMode.Inexact);
	}

	/// <summary>
	/// Holds the Time state while the ring animation plays, then either starts play or, for players
	/// who have not seen it, shows the tutorial.
	/// </summary>
	IEnumerator GameReady() {
		GS = GameState.Time;
		ringAlphaTween.ResetToBeginning ();
		ringAlphaTween.PlayForward ();
		ringScaleTween.ResetToBeginning ();
		ringScaleTween.PlayForward ();
		yield return new WaitForSeconds (ringAlphaTween.duration);
		startObject.SetActive (false);
		if (PlayerPrefs.GetInt ("Tutorial").Equals (1)) {
			gameObject [0].SetActive (true);
			StartCoroutine ("GamePlay");
		} else {
			Tutorial ();
		}
	}

	/// <summary>
	/// Resets all round state and lays eight steps 0.2 s apart while Gradation fades the scene in.
	/// Input stays blocked by the Time state until Ready is set about 1.6 s later.
	/// </summary>
	IEnumerator GamePlay() {
		GS = GameState.Time;
		groundList.Clear ();
		groundNumberList.Clear ();
		objectPool.ClearItem ();
		heroMovePositionTween.from = Vector3.zero;
		heroMovePositionTween.ResetToBeginning ();
		heroMovePositionTween.enabled = false;
		gameObject[1].SetActive (true);
		heroImageObject.SetActive (true);
		groundNumberSame = 0;
		groundXSame = 0;
		groundColor = 0;
		groundX = 0.71f;
		nowScore = 0;
		gaugeTimer = 1f;
		groundVector = Vector3.zero;
		gaugeUI.fillAmount = gaugeTimer;
		scoreText[1].text = nowScore.ToString();
		StartCoroutine ("Gradation");
		for (int a = 0; a < 8; a++) {
			GroundShow ();
			yield return new WaitForSeconds (0.2f);
		}
		// Gradation normally finishes in about 23 ticks, roughly 0.7 s. Stopping it here, then
		// setting color[0], makes sure the material ends on the first color.
		StopCoroutine ("Gradation");
		colorMaterial.color = color [0];
		GS = GameState.Ready ;
	}

	IEnumerator GameOver() {
		GS = GameState.Time;
		score = nowScore;
		// The best score is saved and reported only on a new record. The last score is always
		// saved.
		if (score > best) {
			best = score;
			PlayerPrefs.SetInt ("best", best);
			GameService ();
		}
		PlayerPrefs.SetInt ("score", score);
		audioPlay [2].Play ();
		cameraPositionTween [0].ResetToBeginning ();
		cameraPositionTween [0].PlayForward ();
		cameraPositionTween [1].ResetToBeginning ();
		cameraPositionTween [1].PlayForward ();
		// Stops the gauge for both ways a round ends, since a wrong jump also reaches here.
		StopCoroutine ("GaugeMove");
		yield return new WaitForSeconds (1f);
		// Ads run unless the NoADS key holds a nonzero value. Every fifth game over shows an
		// interstitial. If none is ready, one is requested and a video ad is used when available.
		// The fourth game over shows the rating prompt, and only once ever, because evaluationBool
		// is saved.
		if (PlayerPrefs.GetInt ("NoADS").Equals (0)) {
			overNumber++;
			if (overNumber >= 5) {
				overNumber = 0;
				if (this.admob.isInterstitialReady ()) {
					this.admob.showInterstitial ();
				} else {
					this.admob.loadInterstitial ();
					if (Advertisement.IsReady ("video")) {
						Advertisement.Show ("video");
					}
				}
			} else if (overNumber.Equals (4) && !evaluationBool) {
				evaluationBool = true;
				PlayerPrefs.SetString ("evaluationBool", evaluationBool.ToString ());
				EvaluationReset ();
			}
			PlayerPrefs.SetInt ("overNumber", overNumber);
		}
		GameReset ();
	}

	/// <summary>
	/// The direction comes from the starting alpha. At 0 the material fades in by 0.15 per tick.
	/// Otherwise it is set opaque, fades out, and the oldest step is detached from both lists right
	/// away, before any yield. Seven ticks cover the range, so alpha ends at 1.05 or -0.05.
	/// </summary>
	IEnumerator GroundAlpha(Material material) {
		float alpha = 0.15f;
		Color color = material.color;
		GameObject removeObject = null;
		if (color.a != 0f) {
			color.a = 1f;
			alpha *= -1f;
			removeObject = groundList [0];
			groundList.RemoveAt (0);
			groundNumberList.RemoveAt (0);
		}
		while (true) {
			yield return new WaitForSeconds (waitForSeconds);
			color.a += alpha;
			material.color = color;
			if (color.a >= 1f || color.a <= 0f) {
				if (alpha < 0f) {
					// Only a fade-out returns its object to the pool.
					objectPool.RemoveItem (removeObject);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Blends the background and shared material from transparent color[0] to opaque color[0],
	/// adding 0.045 per 0.03 s tick.
	/// </summary>
	IEnumerator Gradation() {
		float timer = 0f;
		shadowAlphaTween.ResetToBeginning ();
		shadowAlphaTween.PlayForward ();
		Color nowColor = color [0];
		nowColor.a = 0f;
		while (true) {
			Color gradationColor = Color.Lerp (nowColor, color [0], timer);
			subCamera.backgroundColor = gradationColor;
			colorMaterial.color = gradationColor;
			yield return new WaitForSeconds (waitForSeconds);
			timer += 0.045f;
			if (timer >= 1f) {
				break;
			}
		}
	}

	/// <summary>
	/// Gauge drained per tick. At the starting 0.006, a full gauge lasts about 167 ticks, about 5
	/// s; near the 0.0147 cap it lasts about 2 s.
	/// </summary>
	float gaugeSpeed = 0f;

	IEnumerator GaugeMove() {
		// Resets the drain speed at the start of every round.
		gaugeSpeed = 0.006f;
		while (true) {
			yield return new WaitForSeconds (waitForSeconds);
			gaugeTimer -= gaugeSpeed;
			gaugeUI.fillAmount = gaugeTimer;
			// An empty gauge ends the round the same way a wrong jump does.
			if (gaugeTimer <= 0f) {
				StartCoroutine ("GameOver");
				break;
			}
		}
	}

	/// <summary>
	/// Counts the last score up in ten 0.05 s steps, truncating each fraction. A score of 20 shows
	/// 0, 2, 4 and so on up to 18, and then the exact 20.
	/// </summary>
	IEnumerator ScoreUpAction() {
		for (int a = 0; a < 10; a++) {
			scoreText [0].text = ((int)(score * a * 0.1f)).ToString ();
			yield return new WaitForSeconds (0.05f);
		}
		scoreText [0].text = score.ToString ();
	}
}
