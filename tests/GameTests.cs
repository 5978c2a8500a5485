/*
 * Drives the game scene through whole play sessions and checks the resulting labels, bar widths,
 * stored PlayerPrefs values, static game flags and captured console output. A fresh class instance
 * is made for each test, so the constructor and Dispose bracket every test. The constructor
 * redirects console output into a buffer and clears stored prefs. Small finder helpers locate
 * active objects, labels, rect widths, the player and animals by type. Most tests first call
 * play(), remove the animals that would interfere, and then mix taps with timed waits.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays the example's scene through the engine stand-in's frames, pressing the same handlers
/// that the example's tap presses.
/// </summary>
public class GameTests : IDisposable {
	/// <summary>
	/// Collects everything written to the console during one test; adsShown and the log assertions
	/// read it.
	/// </summary>
	private StringWriter log = new StringWriter();
	/// <summary>
	/// Holds the console writer from before the redirect so that Dispose can put it back.
	/// </summary>
	private TextWriter console = Console.Out;

	public GameTests() {
		Console.SetOut(log);
		// Each test starts from empty stored prefs, so values that a previous test set or earned
		// cannot leak into it.
		PlayerPrefs.DeleteAll();
	}

	public void Dispose() {
		Console.SetOut(console);
	}

	private int adsShown() {
		// Splitting on the marker text gives one more piece than there are occurrences. For
		// example, a log containing the text twice splits into three pieces, which gives 2.
		return log.ToString().Split("Interstitial shown").Length - 1;
	}

	// Starts the game with the tutorial already seen.
	private static void play() {
		PlayerPrefs.SetInt("tipKey", 1);
		Example.start();
	}

	private static bool on(string name) {
		// GameObject.Find only returns active objects, and Unity's bool conversion is false for
		// null. The result is therefore true only while an object with that name exists and is
		// active.
		return GameObject.Find(name);
	}

	private static string text(string name) {
		// Throws a NullReferenceException if the object is inactive or missing. Assertions on text
		// therefore also prove that the label is showing.
		return GameObject.Find(name).GetComponent<Text>().text;
	}

	private static float width(string name) {
		return GameObject.Find(name).GetComponent<RectTransform>().sizeDelta.x;
	}

	private static MainCharController player() {
		return GameObject.FindGameObjectWithTag("Player").GetComponent<MainCharController>();
	}

	private static VictimAI animal(VictimAI.VictimType type) {
		// Returns the first animal of the given type, or null if there is none.
		return Array.Find(Object.FindObjectsOfType<VictimAI>(), v => v.victimType == type);
	}

	private static void remove(params VictimAI.VictimType[] types) {
		foreach (VictimAI.VictimType type in types) {
			// Passing a type that is already absent throws, because animal returns null.
			Object.Destroy(animal(type).gameObject);
		}
	}

	/// <summary>
	/// These are the expected distances per frame at a speed of 8.5 (running) and 5 (walking). The
	/// fleeing test compares them with step.
	/// </summary>
	private const float runStep = 8.5f * Example.frameTime;
	private const float walkStep = 5f * Example.frameTime;

	// How far the animal goes in one frame.
	private static float step(VictimAI victim) {
		Vector3 from = victim.transform.position;
		// Advances exactly one frame so that the measured distance can be compared with runStep or
		// walkStep.
		Example.wait(Example.frameTime);
		return Vector3.Distance(from, victim.transform.position);
	}

	private static void killSheep() {
		// The sheep starts at 60 health and each hit deals 20, going 60, then 40, then 20, then 0.
		// Three taps are therefore exactly a kill, provided the sheep is in reach.
		Example.tap("attack");
		Example.tap("attack");
		Example.tap("attack");
	}

	[Fact]
	public void StartShowsStoredStatsAndSetsUpTheRun() {
		PlayerPrefs.SetInt("playerLevel", 2);
		PlayerPrefs.SetInt("playerXp", 440);
		PlayerPrefs.SetInt("healthPts", 1);
		Example.start();
		// The tutorial window appears between 0.25 and 0.3 seconds after start, so this wait is
		// long enough for it to be showing.
		Example.wait(0.3f);
		Assert.Equal("2", text("levelLabel"));
		Assert.Equal("2", text("frontLevelLabel"));
		Assert.Equal(107.5f, width("noXpRect"), 1);
		// With one health point stored, maximum health is 120 instead of the 100 seen elsewhere.
		Assert.Equal("120 / 120", text("healthStats"));
		Assert.Equal(0f, width("noHpRect"));
		Assert.Equal(3, PlayerPrefs.GetInt("questIdRate"));
		Assert.True(AudioListener.pause);
		Assert.Contains("Game Start", log.ToString());
		Assert.Contains("Interstitial loaded", log.ToString());
		Assert.True(on("tutorialWindow"));
	}

	[Fact]
	public void TutorialWalksThroughTipsAndIsShownOnce() {
		Example.start();
		Example.wait(0.25f);
		Assert.False(on("tutorialWindow"));
		Example.wait(0.05f);
		Assert.True(on("tutorialWindow"));
		// While the tutorial is open, time is frozen and the stat and menu taps below open
		// nothing.
		Assert.Equal(0f, Time.timeScale);
		Assert.False(MainCameraScript.isGameRunning);
		Assert.True(on("arrow0"));
		Example.tap("showStatScreen");
		Example.tap("showMenuBtnAction");
		Assert.False(on("playerStatsSCreen") || on("menuBox"));
		Example.tap("nextTip");
		Assert.Equal("Tap the paw to attack animals within reach.", text("tutoriaText"));
		Assert.False(on("arrow0"));
		Assert.True(on("arrow1"));
		Example.tap("nextTip");
		// A second nextTip keeps arrow1 and the Next button, and a third removes both.
		Assert.True(on("arrow1"));
		Assert.True(on("tutorialBtnNext"));
		Example.tap("nextTip");
		Assert.False(on("arrow1"));
		Assert.False(on("tutorialBtnNext"));
		Example.tap("endTutorial");
		Assert.False(on("tutorialWindow"));
		Assert.Equal(1f, Time.timeScale);
		Assert.True(MainCameraScript.isGameRunning);
		// The tutorial's completion has been stored, so after restarting the window stays closed
		// even after a full second.
		Example.start();
		Example.wait(1f);
		Assert.False(on("tutorialWindow"));

		PlayerPrefs.SetInt("tipKey", 0);
		Example.start();
		Example.wait(0.3f);
		// Ending the tutorial right away, with arrow0 still on, must also hide that arrow.
		Example.tap("endTutorial");
		Assert.False(on("arrow0"));
	}

	[Fact]
	public void StatPointsAreSpentOnePerClickUpToTen() {
		PlayerPrefs.SetInt("playerStatPts", 3);
		PlayerPrefs.SetInt("attackPts", 9);
		play();
		remove(VictimAI.VictimType.Deer, VictimAI.VictimType.Panther);
		Example.tap("showStatScreen");
		Assert.True(on("playerStatsSCreen") && on("menuOverlay"));
		Assert.False(on("joystick"));
		Assert.Equal(0f, Time.timeScale);
		// Health points raise maximum health, but the displayed current health also stays full at
		// 120.
		Example.tap("incHealth");
		Assert.Equal("1", text("healthLabel"));
		Assert.Equal("2", text("statPts"));
		Assert.Equal("120 / 120", text("healthStats"));
		Example.tap("incAttack");
		// With attack at 9, only the first tap spends a point. The second is refused at the cap of
		// ten, which leaves one point.
		Example.tap("incAttack");
		Assert.Equal("10", text("attackLabel"));
		Assert.Equal("1", text("statPts"));
		Assert.Equal(70f, player().getAttack());
		Example.tap("incSpeed");
		// Only one point is left, so the second speed tap does nothing and speed ends at 1.
		Example.tap("incSpeed");
		Assert.Equal("1", text("speedLabel"));
		Assert.Equal("0", text("statPts"));
		Example.tap("closeStatScreen");
		Assert.False(on("playerStatsSCreen") || on("menuOverlay"));
		Assert.Equal(1f, Time.timeScale);
		Input.axes = new Vector2(1, 0);
		Example.wait(1f);
		// With one speed point, a full second of input carries the player to about x 11.
		Assert.Equal(11f, player().transform.position.x, 1);
	}

	[Fact]
	public void MenuRestartsOrLeavesForTheMainMenu() {
		play();
		Example.tap("showMenuBtnAction");
		Assert.True(on("menuBox"));
		Assert.False(MainCameraScript.isGameRunning);
		Example.tap("hideMenuBtnAction");
		Assert.False(on("menuBox"));
		Assert.True(MainCameraScript.isGameRunning);
		killSheep();
		Example.tap("hideQuestFinishedWindow");
		Example.tap("restartWithAds");
		// The 730 score from the sheep kill becomes the best score when the game restarts.
		Assert.Equal(730, PlayerPrefs.GetInt("bestScore"));
		Assert.Equal(Example.gameLevel, Application.loadedLevel);
		Assert.Equal("", text("scoreLabel"));
		// Earned XP is kept across the restart, while the reloaded scene brings back a full-health
		// sheep.
		Assert.Equal(250, PlayerPrefs.GetInt("playerXp"));
		Assert.Equal(80.6f, width("noXpRect"), 1);
		Assert.Equal(60f, animal(VictimAI.VictimType.Sheep).getHealth());
		PlayerPrefs.SetInt("nextLevel", 5);
		Example.tap("gotoMainMenuWithAds");
		Assert.Equal(Example.mainMenuLevel, Application.loadedLevel);
		// Going back to the main menu clears the stored nextLevel value.
		Assert.Equal(0, PlayerPrefs.GetInt("nextLevel"));
	}

	[Fact]
	public void PlayerMovesTakesDamageAndDies() {
		play();
		remove(VictimAI.VictimType.Sheep, VictimAI.VictimType.Deer, VictimAI.VictimType.Panther);
		Input.axes = new Vector2(0, -1);
		Example.wait(1f);
		Assert.Equal(-10f, player().transform.position.z, 1);
		// The static playerPos follows the player's transform.
		Assert.Equal(-10f, MainCharController.playerPos.z, 1);
		player().takeDamage(30);
		Assert.Equal("70 / 100", text("healthStats"));
		Assert.Equal(63.6f, width("noHpRect"), 1);
		Assert.False(on("winOverlay"));
		// Damage beyond the remaining 70 clamps health at 0, and that brings up the end overlay
		// with a score of 0.
		player().takeDamage(100);
		Assert.Equal("0 / 100", text("healthStats"));
		Assert.True(on("winOverlay"));
		Assert.Equal("0", text("winScoreLabel"));
		Example.wait(1f);
		// After death the held input no longer moves the player.
		Assert.Equal(-10f, player().transform.position.z, 1);
	}

	[Fact]
	public void AttackHitsOnlyAnimalsInReachAndTheBarFollowsReach() {
		play();
		remove(VictimAI.VictimType.Panther);
		Example.wait(0.05f);
		Assert.True(MainCameraScript.isVictimBarActive);
		Example.tap("attack");
		Assert.Equal(40f, animal(VictimAI.VictimType.Sheep).getHealth());
		// The deer is out of reach, so the same tap leaves it untouched.
		Assert.Equal(100f, animal(VictimAI.VictimType.Deer).getHealth());
		Assert.Equal("-20", GameObject.Find("damageLabel(Clone)").GetComponent<Text>().text);
		Assert.Equal("40 / 60", text("victimHealthStats"));
		Assert.Equal(81.7f, width("noVictimHpRect"), 1);
		animal(VictimAI.VictimType.Sheep).transform.position = new Vector3(0, 0, -4.6f);
		Example.wait(0.05f);
		Assert.False(on("victimBar"));
		Assert.False(MainCameraScript.isVictimBarActive);
		// The reach cutoff for the victim bar lies between z -4.4 and z -4.6.
		animal(VictimAI.VictimType.Sheep).transform.position = new Vector3(0, 0, -4.4f);
		Example.wait(0.05f);
		Assert.True(on("victimBar"));
		Assert.True(MainCameraScript.isVictimBarActive);
	}

	[Fact]
	public void KillRewardsOnceAndTheBodySinksAway() {
		play();
		remove(VictimAI.VictimType.Panther);
		VictimAI sheep = animal(VictimAI.VictimType.Sheep);
		player().takeDamage(50);
		killSheep();
		Assert.Equal("730", text("scoreLabel"));
		// The player took 50 damage before the kill, so showing 65 means the kill restored 15
		// health.
		Assert.Equal("65 / 100", text("healthStats"));
		Assert.Equal(250, PlayerPrefs.GetInt("playerXp"));
		Assert.False(Example.marker(sheep));
		Example.tap("hideQuestFinishedWindow");
		Assert.False(on("rateWindow"));
		// Attacking the dead sheep again must not add score, health or XP a second time.
		Example.tap("attack");
		Example.wait(3f);
		Assert.Equal("730", text("scoreLabel"));
		Assert.Equal("65 / 100", text("healthStats"));
		Assert.Equal(250, PlayerPrefs.GetInt("playerXp"));
		Assert.True(sheep.transform.position.y < 0);
		Example.wait(20f);
		// Within the following 20 seconds the body has sunk and been destroyed, which Unity's null
		// check shows.
		Assert.False(sheep);
	}

	[Fact]
	public void ExperienceCarriesOverSeveralLevelsUpToThirty() {
		// With questNumber 1 the sheep is not the quest animal, so only its awarded XP counts.
		PlayerPrefs.SetInt("questNumber", 1);
		play();
		remove(VictimAI.VictimType.Deer, VictimAI.VictimType.Panther);
		// Starting from level 1, 1300 XP climbs two levels with 20 XP left over, and each level
		// gained grants one stat point.
		animal(VictimAI.VictimType.Sheep).awardedXp = 1300;
		killSheep();
		Assert.Equal("3", text("levelLabel"));
		Assert.Equal(20, PlayerPrefs.GetInt("playerXp"));
		Assert.Equal(2, PlayerPrefs.GetInt("playerStatPts"));
		Assert.Equal(212f, width("noXpRect"), 1);
		Assert.True(on("levelUpEffect"));
		// The level-up effect lasts three seconds: it is still on at 2.9 seconds and gone at 3.0.
		Example.wait(2.9f);
		Assert.True(on("levelUpEffect"));
		Example.wait(0.1f);
		Assert.False(on("levelUpEffect"));

		PlayerPrefs.SetInt("playerLevel", 30);
		play();
		Assert.Equal("30", text("levelLabel"));
		// At level 30 the XP bar is drawn empty, since that is the last level.
		Assert.Equal(0f, width("noXpRect"));

		PlayerPrefs.SetInt("playerLevel", 29);
		PlayerPrefs.SetInt("playerXp", 0);
		play();
		remove(VictimAI.VictimType.Deer, VictimAI.VictimType.Panther);
		// However much XP is gained, the level stops at 30.
		animal(VictimAI.VictimType.Sheep).awardedXp = 80000;
		killSheep();
		Assert.Equal("30", text("levelLabel"));
		Assert.Equal(0f, width("noXpRect"));
	}

	[Fact]
	public void QuestKillShowsTheRewardAndThenTheRatePrompt() {
		// These values make the rate prompt follow the quest reward window when the first quest
		// completes.
		PlayerPrefs.SetInt("isFirstRun", 1);
		PlayerPrefs.SetInt("questIdRate", 1);
		play();
		remove(VictimAI.VictimType.Panther);
		Example.wait(0.05f);
		Assert.Equal("QuestAnimalMarker(Clone)", Example.marker(animal(VictimAI.VictimType.Sheep)).gameObject.name);
		Assert.Equal("VicMarkerPrefab(Clone)", Example.marker(animal(VictimAI.VictimType.Deer)).gameObject.name);
		killSheep();
		Assert.True(on("questDoneWindow"));
		Assert.Equal("150", text("questRewardXpLabel"));
		Assert.Equal(1, PlayerPrefs.GetInt("questNumber"));
		Example.tap("hideQuestFinishedWindow");
		Assert.True(on("rateWindow"));
		Example.tap("rateLater");
		// After the first quest the quest marker moves from the sheep to the deer.
		Assert.Equal("QuestAnimalMarker(Clone)", Example.marker(animal(VictimAI.VictimType.Deer)).gameObject.name);
	}

	[Fact]
	public void RatingRewardsOnceAndLaterMovesTheThreshold() {
		play();
		Example.tap("rateApp");
		Assert.Contains("Open URL: https://play.google.com/store/apps/details?id=", log.ToString());
		// Rating grants 200 XP, and the second tap grants nothing more.
		Assert.Equal(200, PlayerPrefs.GetInt("playerXp"));
		Example.tap("rateApp");
		Assert.Equal(200, PlayerPrefs.GetInt("playerXp"));

		PlayerPrefs.SetInt("isAppRated", 0);
		Example.tap("rateLater");
		// Choosing later moves the prompt threshold to 6, and a restart keeps that value instead
		// of resetting it to the default 3.
		Assert.Equal(6, PlayerPrefs.GetInt("questIdRate"));
		Assert.False(on("rateWindow"));
		play();
		Assert.Equal(6, PlayerPrefs.GetInt("questIdRate"));
	}

	[Fact]
	public void IdleAndWalkAlternate() {
		play();
		remove(VictimAI.VictimType.Deer, VictimAI.VictimType.Panther);
		Animation sheep = animal(VictimAI.VictimType.Sheep).animation;
		Assert.True(sheep.IsPlaying("idle"));
		// The loop caps the wait at 300 steps of 0.05 seconds, so a missing switch fails the
		// assertion instead of hanging the test.
		for (int i = 0; i < 300 && !sheep.IsPlaying("walk"); i++) {
			Example.wait(0.05f);
		}
		Assert.True(sheep.IsPlaying("walk"));
		for (int i = 0; i < 200 && !sheep.IsPlaying("idle"); i++) {
			Example.wait(0.05f);
		}
		Assert.True(sheep.IsPlaying("idle"));
	}

	[Fact]
	public void FleeingLastsPastScareDistanceAndDelta() {
		play();
		remove(VictimAI.VictimType.Sheep, VictimAI.VictimType.Panther);
		VictimAI deer = animal(VictimAI.VictimType.Deer);
		Assert.Equal(runStep, step(deer), 0.01);
		// The deer keeps running at full speed until it is 19.5 units from the player.
		while (deer.getDiatanceToPlayer() < 19.5f) {
			Assert.Equal(runStep, step(deer), 0.01);
		}
		Example.wait(0.1f);
		Assert.Equal(walkStep, step(deer), 0.01);
		// After the deer calms, moving it back nearer to the player does not make it run again.
		deer.transform.position = new Vector3(0, 0, 15);
		Assert.Equal(walkStep, step(deer), 0.01);
	}

	[Fact]
	public void AttackerChargesAndHitsOncePerAttackAnimation() {
		play();
		remove(VictimAI.VictimType.Sheep, VictimAI.VictimType.Deer);
		VictimAI panther = animal(VictimAI.VictimType.Panther);
		while (player().getHealth() == 100f) {
			Example.wait(0.05f);
		}
		// The first hit lands only once the panther is within its hit distance.
		Assert.True(panther.getDiatanceToPlayer() < panther.getHitDistance());
		Assert.Equal(90f, player().getHealth());
		Example.wait(0.9f);
		// Hits come once per attack cycle: nothing at 0.9 seconds after the first hit, then the
		// second hit at 1.0.
		Assert.Equal(90f, player().getHealth());
		Example.wait(0.1f);
		Assert.Equal(80f, player().getHealth());

		player().takeDamage(80);
		Example.wait(1.5f);
		// Once the player is dead, the panther stops its attack animation.
		Assert.False(panther.animation.IsPlaying("attack"));
		Assert.Equal(0f, player().getHealth());
	}

	[Fact]
	public void MinimapPlacesMarkersByDistance() {
		play();
		animal(VictimAI.VictimType.Panther).transform.position = new Vector3(60, 0, 80);
		animal(VictimAI.VictimType.Deer).transform.position = new Vector3(0, 0, 160);
		animal(VictimAI.VictimType.Sheep).transform.position = new Vector3(0, 0, -400);
		Example.wait(0.05f);
		Image panther = Example.marker(animal(VictimAI.VictimType.Panther));
		// The marker offsets come out at 0.6 times the world x and z.
		Assert.Equal(36f, panther.transform.localPosition.x, 1);
		Assert.Equal(48f, panther.transform.localPosition.y, 1);
		// The deer at 160 units is beyond minimap range, so its marker is hidden.
		Assert.False(Example.marker(animal(VictimAI.VictimType.Deer)).gameObject.activeSelf);
		Image sheep = Example.marker(animal(VictimAI.VictimType.Sheep));
		Assert.Equal(-90f, sheep.transform.localPosition.y, 1);
		// The sheep's far marker is pinned at the lower edge, -90, and faded.
		Assert.Equal(0.65f, sheep.color.a, 2);
		Image boss = Example.marker(animal(VictimAI.VictimType.Boss));
		Assert.Equal("questIcon(Clone)", boss.gameObject.name);
		// The boss is marked with a quest icon that sits at the upper edge.
		Assert.Equal(90f, boss.transform.localPosition.y, 1);
	}

	[Fact]
	public void InterstitialsAreShownFromMenusAndReloadedOnResume() {
		play();
		Example.tap("showStatScreen");
		Example.tap("closeStatScreen");
		Example.tap("showStatScreen");
		// The open, close and open sequence brings the count to two shown ads, and opening again
		// while the screen is already open adds none.
		Assert.Equal(2, adsShown());
		Example.tap("showStatScreen");
		Assert.Equal(2, adsShown());
		Example.tap("closeStatScreen");
		Example.tap("restartWithAds");
		Example.tap("gotoMainMenuWithAds");
		// The restart and main-menu taps bring the total to four.
		Assert.Equal(4, adsShown());
	}

	[Fact]
	public void StatButtonBlinksUntilTheStatsScreenOpens() {
		PlayerPrefs.SetInt("questNumber", 1);
		play();
		Assert.False(on("statBtnUnderlay"));
		// With questNumber 1, this XP levels the player up and grants a stat point, which makes
		// the underlay appear.
		animal(VictimAI.VictimType.Sheep).awardedXp = 400;
		killSheep();
		Assert.True(on("statBtnUnderlay"));
		Image underlay = GameObject.Find("statBtnUnderlay").GetComponent<Image>();
		Example.wait(0.7f);
		// The underlay blinks: its alpha is below 0.4 at 0.7 seconds and above 0.4 half a second
		// later.
		Assert.True(underlay.color.a < 0.4f);
		Example.wait(0.5f);
		Assert.True(underlay.color.a > 0.4f);
		Example.tap("showStatScreen");
		Assert.False(on("statBtnUnderlay"));
	}
}
