/*
 * Drives a text-command build of a stair-climbing game through xunit. Launch builds a fresh
 * Program, Run feeds it commands and returns what they printed, and reflection reads GameManger's
 * private stair and gauge fields. One test keeps a single prefs file across all its relaunches, so
 * a relaunch sees what earlier runs stored. The helpers stack in order: LaunchAfterTutorial, then
 * StartGame, then Climb or Lose, which read Right and Wrong again before every tap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>
/// Each test plays the scene that the start builds, with the commands a player types, and reads
/// what the screen shows, what is stored and what the stand-ins were asked.
/// </summary>
public class GameTests : IDisposable {

	/// <summary>
	/// The console, this environment variable, the culture, Time.timeScale and AudioListener.volume
	/// are process-wide, which is why the assembly turns off parallel tests.
	/// </summary>
	StringWriter output = new StringWriter ();
	/// <summary>
	/// Dispose calls Quit on this, so every test has to call Launch at least once.
	/// </summary>
	Program player;

	/// <summary>
	/// Each test gets its own temporary prefs file through PLAYERPREFS, so stored choices can't
	/// leak between tests. Seeding Random with 1 makes stairs repeatable, and en-US is the default
	/// that tests override before Launch.
	/// </summary>
	public GameTests () {
		Environment.SetEnvironmentVariable ("PLAYERPREFS", Path.GetTempFileName ());
		Console.SetOut (output);
		CultureInfo.CurrentCulture = new CultureInfo ("en-US");
		UnityEngine.Random.InitState (1);
	}

	/// <summary>
	/// Quits the last launched game first, then deletes the prefs file the constructor made.
	/// </summary>
	public void Dispose () {
		player.Quit ();
		File.Delete (Environment.GetEnvironmentVariable ("PLAYERPREFS"));
	}

	GameManger game { get { return player.game; } }

	/// <summary>
	/// The prefs file survives the relaunch, so the new game starts from what the old one stored;
	/// that is how tests check that choices last.
	/// </summary>
	void Launch () {
		if (player != null) {
			player.Quit ();
		}
		player = new Program ();
	}

	// Runs the commands and returns what they printed.
	string Run (params string[] commands) {
		// Clearing first makes the result hold only these commands' output, not what Launch or
		// earlier calls printed.
		output.GetStringBuilder ().Clear ();
		foreach (string command in commands) {
			player.Run (command);
		}
		return output.ToString ();
	}

	/// <summary>
	/// A wrong name makes GetField return null and the call throw, and T has to match the field's
	/// type or the cast fails.
	/// </summary>
	T Field<T> (string name) {
		return (T)typeof (GameManger).GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (game);
	}

	/// <summary>
	/// Index 0 is the tile the hero stands on, so entry 1 is the next step: 0 means Left, any other
	/// value Right.
	/// </summary>
	string Right { get { return Field<List<int>> ("groundNumberList") [1].Equals (0) ? "Left" : "Right"; } }
	string Wrong { get { return Right.Equals ("Left") ? "Right" : "Left"; } }

	// The tiles that look shows, from the bottom of the stair up.
	string[] Stair () {
		// One line per tile that look prints; other output is dropped.
		return Run ("look").Split ('\n').Where (line => line.StartsWith ("Tile ")).ToArray ();
	}

	// The start screen, the tutorial already seen.
	void LaunchAfterTutorial () {
		// Tapping Help on the first launch is what lets a later Start tap begin a game rather than
		// the tutorial. The relaunch closes the open tutorial and leaves a plain start screen.
		Launch ();
		Run ("tap Help");
		Launch ();
	}

	/// <summary>
	/// The 2.5 seconds cover the start ring, which is gone between 0.4 and 0.6 seconds, and the
	/// stair growing from one tile to eight.
	/// </summary>
	void StartGame () {
		LaunchAfterTutorial ();
		Run ("tap Start", "wait 2.5");
	}

	/// <summary>
	/// Right is read anew on each step, since the answer changes after every climb.
	/// </summary>
	void Climb (int steps) {
		for (int a = 0; a < steps; a++) {
			Run ("tap " + Right, "wait 0.15");
		}
	}

	/// <summary>
	/// Each wrong tap is followed by a 1.2 second wait. That is longer than the 0.5 plus 0.6
	/// seconds after which the start screen is back, so the next Start tap lands there.
	/// </summary>
	string Lose (int games) {
		string printed = string.Empty;
		for (int a = 0; a < games; a++) {
			printed += Run ("tap Start", "wait 2.5");
			printed += Run ("tap " + Wrong, "wait 1.2");
		}
		return printed;
	}

	/// <summary>
	/// The first launch ignores the best of 99 written beforehand and takes the Korean 1-suffixed
	/// sprites. The en-US relaunch still shows login1, so the first language is kept. It also shows
	/// the stored best of 12, and fills in the stored score of 7 only after a second.
	/// </summary>
	[Fact]
	public void LaunchWipesOldPrefsPicksTheLanguageAndStartsTheServices () {
		PlayerPrefs.SetInt ("best", 99);
		CultureInfo.CurrentCulture = new CultureInfo ("ko-KR");
		Launch ();
		Assert.Equal ("B 0", game.bestText [0].text);
		Assert.Equal ("login1", game.languageFacebookLogin.spriteName);
		Assert.Equal ("soundon", game.soundUI.spriteName);
		Assert.Equal (2f, AudioListener.volume);
		string printed = output.ToString ();
		foreach (string call in new[] { "PlayGamesPlatform.Activate", "FB.Init", "Advertisement.Initialize", "Admob.loadInterstitial", "Authenticate", "ReportScore 0", "CustomEvent GameIntro" }) {
			Assert.Contains (call, printed);
		}

		PlayerPrefs.SetInt ("best", 12);
		PlayerPrefs.SetInt ("score", 7);
		CultureInfo.CurrentCulture = new CultureInfo ("en-US");
		Launch ();
		Assert.Equal ("login1", game.languageFacebookLogin.spriteName);
		Assert.Equal ("B 12", game.bestText [0].text);
		Assert.NotEqual ("7", game.scoreText [0].text);
		Run ("wait 1");
		Assert.Equal ("7", game.scoreText [0].text);
	}

	/// <summary>
	/// The start screen is still up at 0.4 seconds even with two Start taps, and gone by 0.6. The
	/// game then shows one tile, and eight after two more seconds.
	/// </summary>
	[Fact]
	public void StartPlaysTheRingThenShowsTheGameAndEightTiles () {
		LaunchAfterTutorial ();
		Run ("tap Start", "tap Start", "wait 0.4");
		Assert.True (game.startObject.activeSelf);
		Run ("wait 0.2");
		Assert.False (game.startObject.activeSelf);
		Assert.True (game.gameObject [0].activeSelf && game.gameObject [1].activeSelf && game.heroImageObject.activeSelf);
		Assert.Single (Stair ());
		Run ("wait 2");
		Assert.Equal (8, Stair ().Length);
	}

	/// <summary>
	/// The shared colour is expected to change after a climb only when that answer was Right. After
	/// a wrong tap, a right tap no longer adds to the score of 1.
	/// </summary>
	[Fact]
	public void RightTapsClimbAndAWrongTapEndsTheRun () {
		StartGame ();
		Color shared = game.colorMaterial.color;
		string right = Right;
		Run ("tap " + right, "wait 0.1");
		Assert.Contains (", -", Stair () [0]);
		Assert.Equal ("1", game.scoreText [1].text);
		Assert.Equal (right.Equals ("Right"), !game.colorMaterial.color.Equals (shared));
		Assert.Equal (8, Field<List<GameObject>> ("groundList").Count);
		Assert.Contains ("sound OverSound", Run ("wait 0.1", "tap " + Wrong, "wait 0.2"));
		Run ("tap " + Right, "wait 0.2");
		Assert.Equal ("1", game.scoreText [1].text);
	}

	/// <summary>
	/// The gauge stays full through the first second without any tap. One climb and a second later
	/// it sits between 0.75 and 0.9, and six more seconds empty it and end the run.
	/// </summary>
	[Fact]
	public void TheGaugeDrainsAndEndsTheRunWhenEmpty () {
		StartGame ();
		Run ("wait 1");
		Assert.Equal (1f, game.gaugeUI.fillAmount);
		Climb (1);
		Run ("wait 1");
		Assert.InRange (game.gaugeUI.fillAmount, 0.75f, 0.9f);
		Run ("wait 6");
		Assert.True (game.gaugeUI.fillAmount <= 0f);
		Assert.True (game.startObject.activeSelf);
	}

	/// <summary>
	/// The start screen is still hidden 0.5 seconds after the wrong tap and back by 1.1.
	/// </summary>
	[Fact]
	public void GameOverSavesAndReportsTheBestThenShowsTheStartScreen () {
		StartGame ();
		Climb (10);
		string printed = Run ("tap " + Wrong, "wait 0.5");
		Assert.Contains ("ReportScore 10", printed);
		Assert.Contains ("ReportProgress ACHIEVEMENT_ID_10 ", printed);
		Assert.DoesNotContain ("ACHIEVEMENT_ID_50", printed);
		Assert.Equal (10, PlayerPrefs.GetInt ("best"));
		Assert.Equal (10, PlayerPrefs.GetInt ("score"));
		Assert.False (game.startObject.activeSelf);
		Run ("wait 0.6");
		Assert.True (game.startObject.activeSelf);
		Assert.Equal ("B 10", game.bestText [0].text);
	}

	/// <summary>
	/// In each of the seven rounds, a wrong tap neither removes a tile nor moves the hero off the
	/// first one, and a right tap removes one, so eight tiles fall to one. While more than two
	/// tiles remain, the touch hint sits at x -250 when the next answer is Left and 250 when it is
	/// Right. A relaunched Help tutorial is expected to build the same stair.
	/// </summary>
	[Fact]
	public void TheTutorialTeachesOnTheSameStairThenClearStartsAGame () {
		Launch ();
		Run ("tap Start", "wait 0.6");
		Assert.True (game.tutorialImageObject.activeInHierarchy);
		Run ("tap Left", "wait 2");
		string[] stair = Stair ();
		for (int tiles = 8; tiles > 1; tiles--) {
			Assert.Equal (tiles, Field<List<GameObject>> ("groundList").Count);
			Run ("tap " + Wrong, "wait 0.15");
			Assert.Equal (tiles, Field<List<GameObject>> ("groundList").Count);
			Assert.Equal (Field<List<GameObject>> ("groundList") [0].transform.position.ToString (), game.heroMovePositionTween.transform.position.ToString ());
			Assert.False (game.tutorialClearObject.activeSelf);
			Run ("tap " + Right, "wait 0.15");
			if (tiles > 2) {
				Assert.Equal (Right.Equals ("Left") ? -250f : 250f, game.tutorialTouchTransform.localPosition.x);
			}
		}
		Assert.True (game.tutorialClearObject.activeSelf);
		Assert.False (game.tutorialTouchObject.activeSelf);
		Run ("tap Clear", "wait 2");
		Assert.False (game.tutorialObject.activeSelf);
		Assert.True (game.gameObject [0].activeSelf);
		Assert.Equal (8, Stair ().Length);

		Launch ();
		Run ("tap Help", "tap Left", "wait 2");
		Assert.Equal (stair, Stair ());
	}

	/// <summary>
	/// Stop at 0.7 seconds opens nothing. Once playing, Stop sets timeScale to 0 and the gauge
	/// holds still. Home restores timeScale 1, and back followed by Home also closes a tutorial.
	/// </summary>
	[Fact]
	public void StopFreezesTheGameReplayResumesAndHomeLeaves () {
		LaunchAfterTutorial ();
		Run ("tap Start", "wait 0.7", "tap Stop");
		Assert.False (game.stopObject.activeSelf);
		Run ("wait 2");
		Climb (1);
		Run ("tap Stop", "wait 1");
		float fill = game.gaugeUI.fillAmount;
		Assert.Equal (0f, Time.timeScale);
		Assert.True (game.stopObject.activeSelf);
		Assert.False (game.gameObject [1].activeSelf);
		Run ("wait 1");
		Assert.Equal (fill, game.gaugeUI.fillAmount);
		Run ("tap Replay", "wait 0.5");
		Assert.True (game.gameObject [1].activeSelf);
		Assert.True (game.gaugeUI.fillAmount < fill);
		Run ("tap Stop", "tap Home");
		Assert.Equal (1f, Time.timeScale);
		Assert.True (game.startObject.activeSelf);
		Assert.False (game.stopObject.activeSelf);
		Run ("tap Help", "tap Left", "wait 2", "back", "tap Home");
		Assert.False (game.tutorialObject.activeSelf);
	}

	/// <summary>
	/// Volume is 0 when off and 2 when on, and the next launch reads the choice back.
	/// </summary>
	[Fact]
	public void SoundSwitchesAndTheChoiceLasts () {
		Launch ();
		Run ("tap Sound");
		Assert.Equal ("soundoff", game.soundUI.spriteName);
		Assert.Equal (0f, AudioListener.volume);
		Launch ();
		Assert.Equal ("soundoff", game.soundUI.spriteName);
		Assert.Equal (0f, AudioListener.volume);
		Run ("tap Sound");
		Assert.Equal ("soundon", game.soundUI.spriteName);
		Assert.Equal (2f, AudioListener.volume);
	}

	/// <summary>
	/// With ja-JP the sprites take the 2 suffix. Good then Good opens the market link and closes
	/// panel and blocker, Bad then Good opens a mail link, and Bad twice closes with no link.
	/// </summary>
	[Fact]
	public void TheRatingPromptLeadsToTheStoreOrToSupport () {
		CultureInfo.CurrentCulture = new CultureInfo ("ja-JP");
		Launch ();
		Run ("tap Evaluation");
		Assert.Equal ("ratetitle2", game.languageEvaluationUI.spriteName);
		Assert.Equal ("rategood2", game.languageGoodUI.spriteName);
		Run ("tap Good");
		Assert.Equal ("storebad2", game.languageBadUI.spriteName);
		Assert.False (game.evaluationCloseObject.activeSelf);
		Assert.Contains ("OpenURL market:", Run ("tap Good"));
		Assert.False (game.evaluationObject.activeSelf || game.clickObject.activeSelf);
		Assert.Contains ("OpenURL mailto:", Run ("tap Evaluation", "tap Bad", "tap Good"));
		Assert.DoesNotContain ("OpenURL", Run ("tap Evaluation", "tap Bad", "tap Bad"));
		Assert.False (game.evaluationObject.activeSelf);
		Run ("tap Evaluation", "tap Close");
		Assert.False (game.evaluationObject.activeSelf || game.clickObject.activeSelf);
	}

	/// <summary>
	/// When offline, the Facebook button opens the network popup instead of the panel.
	/// </summary>
	[Fact]
	public void TheFacebookPanelLogsInAndCallsFacebook () {
		Launch ();
		Run ("tap Facebook");
		Assert.True (game.facebookObject.activeSelf);
		Assert.Equal ("share0", game.languageFacebookShare.spriteName);
		Assert.Equal ("invite0", game.languageFacebookInvite.spriteName);
		Assert.Equal ("request0", game.languageFacebookRequest.spriteName);
		Run ("tap Login");
		Assert.Equal ("logout", game.facebookLogin.spriteName);
		Assert.Equal ("logout0", game.languageFacebookLogin.spriteName);
		string printed = Run ("tap Share", "tap Request", "tap Invite", "tap Login");
		foreach (string call in new[] { "FB.ShareLink", "FB.AppRequest", "FB.Mobile.AppInvite", "FB.LogOut" }) {
			Assert.Contains (call, printed);
		}
		Assert.Equal ("login0", game.languageFacebookLogin.spriteName);
		Run ("tap Close", "offline", "tap Facebook");
		Assert.False (game.facebookObject.activeSelf);
		Assert.True (game.networkObject.activeSelf);
	}

	[Fact]
	public void RankAndAchievementOpenTheBoardsOnline () {
		Launch ();
		Assert.Contains ("ShowLeaderboardUI", Run ("tap Rank"));
		Assert.Contains ("ShowAchievementsUI", Run ("tap Achievement"));
		Assert.DoesNotContain ("Show", Run ("offline", "tap Achievement"));
		Assert.True (game.networkObject.activeSelf);
	}

	/// <summary>
	/// NoADS without a purchase prints a failure and stores 0. A purchase fed straight to
	/// ProcessPurchase then keeps five lost games free of the rating prompt and the interstitial
	/// that the next test sees.
	/// </summary>
	[Fact]
	public void TheStoreAnswersUnpaidAndOnlyAPaidNoAdsStopsPromptAndAds () {
		LaunchAfterTutorial ();
		Assert.Contains ("Purchase failed", Run ("tap NoADS"));
		Assert.Equal (0, PlayerPrefs.GetInt ("NoADS"));
		Run ("offline", "tap NoADS");
		Assert.True (game.networkObject.activeSelf);
		Run ("tap Click", "online");
		game.inApp.ProcessPurchase ("NoADS");
		string printed = Lose (5);
		Assert.False (game.evaluationObject.activeSelf);
		Assert.DoesNotContain ("showInterstitial", printed);
	}

	/// <summary>
	/// The prompt comes on the fourth game and the interstitial on the fifth, followed by loading
	/// the next one. After a relaunch, four more games don't bring the prompt back.
	/// </summary>
	[Fact]
	public void TheFourthGameOverAsksForARatingOnceAndTheFifthShowsAnAd () {
		LaunchAfterTutorial ();
		string printed = Lose (3);
		Assert.False (game.evaluationObject.activeSelf);
		Lose (1);
		Assert.True (game.evaluationObject.activeSelf);
		Run ("tap Close");
		Assert.DoesNotContain ("showInterstitial", printed);
		Assert.Contains ("Admob.showInterstitial\nAdmob.loadInterstitial", Lose (1));
		Launch ();
		Lose (4);
		Assert.False (game.evaluationObject.activeSelf);
	}

	[Fact]
	public void ATapOnTheBlockerClosesTheNetworkPopup () {
		Launch ();
		Run ("offline", "tap Rank");
		Assert.True (game.networkObject.activeSelf && game.clickObject.activeSelf);
		Run ("tap Click");
		Assert.False (game.networkObject.activeSelf || game.clickObject.activeSelf);
	}

	/// <summary>
	/// During play, back opens Stop and then resumes; during the start ring it does nothing. It
	/// closes the Facebook panel, the network popup and the rating prompt without opening the exit
	/// dialog. Only on the bare start screen does it open exit with the blocker.
	/// </summary>
	[Fact]
	public void TheBackKeyClosesTheTopmostThing () {
		StartGame ();
		Run ("back");
		Assert.True (game.stopObject.activeSelf);
		Run ("back");
		Assert.True (game.gameObject [1].activeSelf);
		Launch ();
		Run ("tap Start", "wait 0.7", "back");
		Assert.False (game.stopObject.activeSelf || game.exitObject.activeSelf);
		Launch ();
		Run ("tap Facebook", "back");
		Assert.False (game.facebookObject.activeSelf || game.clickObject.activeSelf);
		Run ("offline", "tap Rank", "back");
		Assert.False (game.networkObject.activeSelf || game.exitObject.activeSelf);
		Run ("tap Evaluation", "back");
		Assert.False (game.exitObject.activeSelf);
		Run ("tap Close", "back");
		Assert.True (game.exitObject.activeSelf && game.clickObject.activeSelf);
		Run ("back");
		Assert.False (game.exitObject.activeSelf || game.clickObject.activeSelf);
		Run ("back", "tap No");
		Assert.False (game.exitObject.activeSelf);
		Assert.Contains ("Quit", Run ("back", "tap Yes"));
	}

	/// <summary>
	/// Touches are tracked by id, so each lift on its own button fires that button while the others
	/// stay held. A lift over a different button, Help here, fires nothing and drops the held
	/// scale.
	/// </summary>
	[Fact]
	public void HeldButtonsShowItAndOnlyALiftOnTheButtonCounts () {
		Launch ();
		Assert.Contains ("Rank scale 1.20", Run ("down 0 Rank", "down 1 Sound", "down 2 Achievement", "wait 0.2", "look"));
		Assert.Equal ("soundonClick", game.soundUI.spriteName);
		Run ("up 1 Sound");
		Assert.Equal ("soundoff", game.soundUI.spriteName);
		string printed = Run ("up 2 Achievement", "look");
		Assert.Contains ("ShowAchievementsUI", printed);
		Assert.Contains ("Rank scale 1.20", printed);
		Assert.Contains ("ShowLeaderboardUI", Run ("up 0 Rank"));
		Assert.DoesNotContain ("Show", Run ("down 0 Rank", "down 1 Sound", "up 1 Help", "up 0 Help"));
		Assert.Equal ("soundoff", game.soundUI.spriteName);
		Assert.DoesNotContain ("Rank scale", Run ("look"));
	}

	/// <summary>
	/// Pausing and quitting each schedule the same local notification.
	/// </summary>
	[Fact]
	public void GoingToTheBackgroundOrQuittingSetsTheReminder () {
		Launch ();
		Assert.Contains ("LocalNotification 1 28000 ", Run ("pause"));
		output.GetStringBuilder ().Clear ();
		player.Quit ();
		Assert.Contains ("LocalNotification 1 28000 ", output.ToString ());
	}

	/// <summary>
	/// A tile's red channel is expected to differ from the one below exactly where its number is 1,
	/// the Right answer. No five zeros in a row may follow the hero's tile.
	/// </summary>
	[Fact]
	public void EachTileSwitchesColourExactlyWhenRightIsTheAnswerAndTheHeroStandsOnTheFirst () {
		StartGame ();
		for (int step = 0; step < 30; step++) {
			List<GameObject> ground = Field<List<GameObject>> ("groundList");
			List<int> numbers = Field<List<int>> ("groundNumberList");
			Assert.Equal (ground [0].transform.position.ToString (), game.heroMovePositionTween.transform.position.ToString ());
			for (int a = 1; a < ground.Count; a++) {
				Assert.Equal (numbers [a].Equals (1), ground [a].GetComponent<Renderer> ().material.color.r != ground [a - 1].GetComponent<Renderer> ().material.color.r);
			}
			Assert.DoesNotContain ("0,0,0,0,0", string.Join (",", numbers.Skip (1)));
			Climb (1);
		}
		Assert.Equal ("30", game.scoreText [1].text);
	}

	/// <summary>
	/// The first tap keeps the gauge capped at 1 and takes gaugeSpeed from 0.006 to 0.006024. After
	/// a second of drain, the next tap adds about 0.1, and speed becomes 0.006 × 1.008016 ≈
	/// 0.006048.
	/// </summary>
	[Fact]
	public void ARightTapRefillsATenthOfTheGaugeUpToFullAndSpeedsTheDrain () {
		StartGame ();
		Run ("tap " + Right);
		Assert.Equal (1f, Field<float> ("gaugeTimer"));
		Assert.Equal (0.006f * 1.004f, Field<float> ("gaugeSpeed"), 6);
		Run ("wait 1");
		float before = Field<float> ("gaugeTimer");
		Run ("tap " + Right);
		Assert.InRange (Field<float> ("gaugeTimer"), before + 0.09f, before + 0.1001f);
		Assert.Equal (0.006f * 1.004f * 1.004f, Field<float> ("gaugeSpeed"), 6);
	}
}
