/*
 * Drives the in-game HUD and menus for a level: player and target health bars, score, experience
 * and level, stat-point spending, the pause, stat, quest-done, rating and end-game panels, and a
 * first-run tutorial. Start wires its handlers to static events on VictimAI, QuestManager and
 * MainCharController, and OnDestroy removes them again. Persistent progress lives in PlayerPrefs:
 * level, xp, unspent stat points, three stat ranks, the quest counter that times the rate prompt,
 * and flags for first run, rating and tutorial. Each panel opened here calls pauseGame, which
 * zeroes Time.timeScale and clears the shared isGameRunning flag, and the close paths go through
 * resumeRunning. Level-ups raise events that other listeners use to show and hide an effect.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine.Cloud.Analytics;

public class MainCameraScript : MonoBehaviour {
	const float height = 40f;
	const float maxWidth = 212f;

	public Image statBtnUnderlay;


	public Text healthStats;
	public RectTransform noHpRect;
	public GameObject menuOverlay;
	public GameObject menuBox;
	public GameObject winOverlay;
	public GameObject playerStatsSCreen;
	public GameObject joystick;
	public Text winScoreLabel;
	public Text scoreLabel;
	public Text levelLabel;
	public Text statPts;
	public Text healthLabel;
	public Text attackLabel;
	public Text speedLabel;
	public Text frontLevelLabel;
	public RectTransform noXpRect;

	private float victimHeight = 27.9f;
	private float victimMaxWidth = 245.1f;
	private float xpOverlayMaxWidth = 215f;

	//Tutorial UI
	public GameObject tutorialWindow;
	public Text tutoriaText;
	public GameObject tutorialBtnNext;
	/// <summary>
	/// One tutorial step read from the JSON resource: the text shown in the window and the index
	/// into arrows of the pointer to show, where a negative index shows none.
	/// </summary>
	private class TutorialTip{
		public string TipText{get;set;}
		public int ArrowIndex{get;set;}
		public void print(){
			Debug.Log( "Tip text: "+ TipText);
			Debug.Log( "Arrow index: "+ ArrowIndex);
		}
	};

	//Victime

	public GameObject victimBar;
	public Text victimHealthStats;
	public RectTransform noVictimHpRect;
	public GameObject questDoneWindow;
	public Text questRewardXpLabel;

	//RateMenu
	public GameObject rateWindow;
	/// <summary>
	/// Static, so other scripts can read it without a reference; written by Start, pauseGame and
	/// resumeRunning.
	/// </summary>
	public static bool isGameRunning;
	public static bool isVictimBarActive;

	//Logic
	private GameObject player;
	private bool showNewAlert;
	private bool isTutorialOn;

	//Arrows
	public GameObject[] arrows;
	public GameObject arrowsObject;
	/// <summary>
	/// Index of the arrow now visible, or -1 when none is; showTip and endTutorial use it to hide
	/// the previous one.
	/// </summary>
	private int currentArrowIndex = -1;

	//Player
	int [] xpArray = {400, 880, 1440, 2080, 2800, 3600, 4000, 5440, 6480, 7600,
		8712, 9878, 11096, 12364, 13680, 15040, 16442, 17884, 19364, 20880,
		22428, 24006, 25612, 27244, 29000, 30576, 32270, 33980, 35704, 37440};
	private int level;
	private float xp;

	//Player prefs
	private const string QUEST_NUMBER_KEY = "questNumber";
	private const string playerLevelKey = "playerLevel";
	private const string playerXpKey = "playerXp";
	private const string playerStatPtsKey = "playerStatPts";
	private const string healthPtsKey = "healthPts";
	private const string attackPtsKey = "attackPts";
	private const string speedPtsKey = "speedPts";
	private const string questNumberKey = "questNumber";
	private const string tipKey = "tipKey";

	//Tutorial json keys
	private const string TIP_FILE_NAME = "tutorialTips";
	private const string TIP_COUNT_KEY = "tipCount";
	private const string TIP_PREFIX_KEY = "tip";
	private const string TIP_TEXT_KEY = "text";
	private const string TIP_ARROW_INDEX_KEY = "arrowIndex";

	/// <summary>
	/// Filled by loadTips when the tutorial starts; currenTipIndex walks it from 0.
	/// </summary>
	private TutorialTip [] tips;
	private int currenTipIndex;

	private bool isEffectShowing;
	private UnderLayer lastVictimWhichWasUnderLayed;

	//RATE
	private const string IS_APP_RATED_KEY = "isAppRated";
	private const string QUEST_ID_RATE = "questIdRate";
	private const string IS_FIRST_RUN_KEY = "isFirstRun";


	//Actions
	public delegate void SaveScore();
	/// <summary>
	/// Raised by restartGame and gotoMainMenu just before a scene load, so the score is saved
	/// before the scene changes.
	/// </summary>
	public static event SaveScore savePlayerScore;

	public delegate void ShowLevelUpEffect();
	/// <summary>
	/// Raised on a level-up, at most once while isEffectShowing is set; WaitAndHideEffect raises
	/// hideLevelUpEffect three seconds of game time later and clears the flag.
	/// </summary>
	public static event ShowLevelUpEffect showLevelUpEffect;

	public delegate void HideLevelUpEffect();
	public static event HideLevelUpEffect hideLevelUpEffect;

	/// <summary>
	/// Direction of the alpha pulse in checkUnderlayUpdate: true while fading toward 0.2, false
	/// while rising toward 1.
	/// </summary>
	private bool fadeOut;

	/// <summary>
	/// Reads the tutorialTips text asset, takes the count from tipCount and then reads nodes tip1
	/// to tipN, so a count of 3 reads tip1, tip2 and tip3 into indices 0 to 2.
	/// </summary>
	private void loadTips(){
		TextAsset jsonFile = (TextAsset)Resources.Load(TIP_FILE_NAME, typeof(TextAsset));

		var tipsJson = JSON.Parse(jsonFile.ToString());
		int count = tipsJson[TIP_COUNT_KEY].AsInt;
		tips = new TutorialTip[count];
		for (int i = 0; i < count; i++) {
			var tipNode = tipsJson[TIP_PREFIX_KEY+(i+1)];

			TutorialTip t = new TutorialTip();
			t.TipText = tipNode[TIP_TEXT_KEY].Value;
			t.ArrowIndex = tipNode[TIP_ARROW_INDEX_KEY].AsInt;
			tips[i] = t;

		}
		printTips ();
	}

	private void printTips(){
		for (int i = 0; i < tips.Length; i++) {
			tips[i].print();
		}
	}

	private void showVictimBar(GameObject victim){
		victimBar.SetActive (true);
		updateBar (victim);
	}


	/// <summary>
	/// Spends one unspent stat point on the given stat key, then tells the character controller so
	/// the change takes effect in play. Nothing happens with no points left or when the stat is
	/// already at 10; for example with 2 points and health at 9 the first call gives health 10 and
	/// 1 point, and a second call changes nothing.
	/// </summary>
	private void incStat(string statKey){
		int val = PlayerPrefs.GetInt (statKey);
		int totalPts = PlayerPrefs.GetInt (playerStatPtsKey);
		if (totalPts > 0 && val < 10) {
			val++;
			totalPts--;
			PlayerPrefs.SetInt(statKey, val);
			PlayerPrefs.SetInt(playerStatPtsKey, totalPts);
			MainCharController mcc = (MainCharController) player.GetComponent (typeof(MainCharController));
			switch (statKey) {
			case healthPtsKey:
				mcc.incMaxHealth ();
				// Max health changed, so the bar's text and empty width are redrawn at once.
				updatePlayerBar ();
				break;
			case attackPtsKey:
				mcc.incAttack ();
				break;
			case speedPtsKey:
				mcc.incSpeed ();
				break;
			default:
				break;
			}
			updateLabels ();
		}
	}

	private void updateIconLevel(){
		frontLevelLabel.text = (PlayerPrefs.GetInt(playerLevelKey)).ToString();
	}

	public void incHealth(){
		incStat (healthPtsKey);
	}

	public void incAttack(){
		incStat (attackPtsKey);
	}

	public void incSpeed(){
		incStat (speedPtsKey);
	}


	private void updateLabels(){
		healthLabel.text = (PlayerPrefs.GetInt (healthPtsKey)).ToString ();
		attackLabel.text = (PlayerPrefs.GetInt (attackPtsKey)).ToString ();
		speedLabel.text = (PlayerPrefs.GetInt (speedPtsKey)).ToString ();
		statPts.text = (PlayerPrefs.GetInt (playerStatPtsKey)).ToString ();
	}

	/// <summary>
	/// Shows the target's health as text and shrinks the bar by widening the empty overlay over it:
	/// with 30 of 120 health the overlay is (1 - 0.25) * 245.1, about 183.8 wide.
	/// </summary>
	private void updateBar(GameObject victim){
		VictimAI vai = (VictimAI) victim.GetComponent (typeof(VictimAI));
		float victimHealth = vai.getHealth ();
		float victimMaxHealth = vai.getMaxHealth ();
		victimHealthStats.text = (victimHealth + " / " + victimMaxHealth);
		float noVictimHpWidth = ((1f - victimHealth / victimMaxHealth) * victimMaxWidth);
		noVictimHpRect.sizeDelta = new Vector2 (noVictimHpWidth, noVictimHpRect.sizeDelta.y);
	}

	/// <summary>
	/// A missing level key reads as 0; storing 1 keeps xpArray[level - 1] in incPlayerXp in range,
	/// which is why Start calls this before incPlayerXp.
	/// </summary>
	private void checkLevel(){
		int level = PlayerPrefs.GetInt(playerLevelKey);
		if (level == 0) {
			level = 1;
			PlayerPrefs.SetInt (playerLevelKey, level);
		}
	}


	//Player stats
	public void showStatScreen(){
		// Menus stay closed while the tutorial runs, since the tutorial holds the pause itself.
		if (!isTutorialOn) {
			pauseGame ();
			menuOverlay.SetActive (true);
			playerStatsSCreen.SetActive (true);
			joystick.SetActive (false);
			// Clears the pulsing highlight set by a level-up, as Update hides it once this is
			// false.
			showNewAlert = false;
			updateLabels ();
			AdsManager.showAds ();
		}
	}

	public void showQuestFinishedWindow(string score){
		pauseGame ();
		menuOverlay.SetActive (true);
		questDoneWindow.SetActive (true);
		joystick.SetActive(false);
		questRewardXpLabel.text = score;
	}

	public void closeStatScreen(){
		resumeRunning ();
		menuOverlay.SetActive (false);
		playerStatsSCreen.SetActive (false);
		joystick.SetActive (true);
	}

	private void registerLevelUp(int level){
		GA.API.Design.NewEvent("Level  Up", level);
	}

	/// <summary>
	/// Adds xp and levels up against xpArray, whose entry level - 1 is the xp needed to leave that
	/// level. The xp bar is drawn by widening the empty overlay: at level 2 with 500 of 880 it is
	/// (1 - 500 / 880) * 215, about 92.8 wide. A call with 0, as in Start, only redraws the bar and
	/// labels from saved values.
	/// </summary>
	private void incPlayerXp(int ammount){
		int level = PlayerPrefs.GetInt (playerLevelKey);
		float xp = PlayerPrefs.GetInt (playerXpKey);
		float maxXp = xpArray [level - 1];
		// At level 30 the xp is pinned to the last threshold, 37440, so the bar shows full.
		if (level != 30) {
			xp = xp + ammount;
			// One large award can cross several thresholds; each pass adds a level and a stat
			// point and carries the remainder, e.g. level 1 with 300 xp plus 600 gives 900, which
			// is level 2 with 500 of 880. Passes stop at level 30.
			while (xp >= maxXp && level < 30) {
				level++;
				registerLevelUp (level);
				if (!isEffectShowing) {
					showLevelUpEffect ();
					isEffectShowing = true;
					StartCoroutine(WaitAndHideEffect(3));
				}
				showNewAlert = true;
				int statPts = PlayerPrefs.GetInt (playerStatPtsKey);
				statPts++;
				PlayerPrefs.SetInt (playerStatPtsKey, statPts);
				xp = xp - maxXp;
				maxXp = xpArray [level - 1];
			}
			// What carries past level 30 is dropped and the bar held full, as below.
			if (xp > maxXp) {
				xp = maxXp;
			}
		} else {
			xp = maxXp;
		}
		levelLabel.text = (level).ToString ();
		PlayerPrefs.SetInt (playerLevelKey, level);
		PlayerPrefs.SetInt (playerXpKey, (int)xp);

		updateIconLevel ();

		float noXpWidth = (1f - xp / maxXp) * xpOverlayMaxWidth;
		noXpRect.sizeDelta = new Vector2 (noXpWidth, noXpRect.sizeDelta.y);
	}

	private void hideVictimBar(){
		victimBar.SetActive (false);
	}

	private void showEndGame(int score){
		winOverlay.SetActive (true);
		menuOverlay.SetActive (true);
		winScoreLabel.text = score.ToString();
	}

	private void updatePlayerBar(){
		MainCharController mcc = (MainCharController) player.GetComponent (typeof(MainCharController));
		float playerHealth = mcc.getHealth ();
		float playerMaxHealth = mcc.getMaxHealth ();
		healthStats.text = (playerHealth + " / " + playerMaxHealth);
		float noHpWidth = ((1f - playerHealth / playerMaxHealth) * maxWidth);
		noHpRect.sizeDelta = new Vector2 (noHpWidth, noHpRect.sizeDelta.y);
	}

	public void showMenuBtnAction(){
		if (!isTutorialOn) {
			pauseGame ();
			menuOverlay.SetActive (true);
			menuBox.SetActive (true);
		}

	}

	public void hideMenuBtnAction(){
		resumeRunning ();
		menuOverlay.SetActive (false);
		menuBox.SetActive (false);
	}

	/// <summary>
	/// Each close path runs through here, so each also calls AdsManager.initInterstitial besides
	/// restoring timeScale to 1.
	/// </summary>
	private void resumeRunning(){
		AdsManager.initInterstitial ();
		Time.timeScale = 1f;
		isGameRunning = true;
	}

	private void pauseGame(){
		Time.timeScale = 0;
		isGameRunning = false;
	}

	public void restartWithAds(){
		AdsManager.showAds ();
		UnityAnalytics.CustomEvent ("RestartFromGameMenu", new Dictionary<string, object>{});
		restartGame ();
	}

	/// <summary>
	/// Resumes first because Time.timeScale is global and would otherwise stay 0 in the reloaded
	/// scene.
	/// </summary>
	public void restartGame(){
		resumeRunning ();
		savePlayerScore ();
		Application.LoadLevel(Application.loadedLevel);
	}

	public void gotoMainMenuWithAds(){
		AdsManager.showAds ();
		UnityAnalytics.CustomEvent ("ExitFromGameMenu", new Dictionary<string, object>{});
		gotoMainMenu ();
	}

	/// <summary>
	/// Resets nextLevel to 0, then loads the scene at build index 2 after the same resume and save
	/// as restartGame.
	/// </summary>
	public void gotoMainMenu(){
		resumeRunning ();
		savePlayerScore ();
		PlayerPrefs.SetInt("nextLevel", 0);
		Application.LoadLevel(2);
	}

	private void updateScore(int score){
		scoreLabel.text = score.ToString();
	}

	private void checkSound(){
		// A missing soundOn key reads as 0, so audio stays paused unless a non-zero value has been
		// stored.
		AudioListener.pause = PlayerPrefs.GetInt("soundOn") == 0;
	}

	IEnumerator WaitAndHideEffect(float waitTime){
		yield return new WaitForSeconds(waitTime);
		hideLevelUpEffect ();
		isEffectShowing = false;
	}

	IEnumerator WaitAndCheckTutorial(float waitTime){
		yield return new WaitForSeconds (waitTime);
		checkTutorial ();
	}

	public void rateApp(){
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.bearsimulator");
		GA.API.Design.NewEvent("App rated(or not)");
		ratedDone ();
	}

	IEnumerator WaitAndCloseRateWindow(float waitTime){
		yield return new WaitForSeconds (waitTime);
		ratedDone ();
	}

	/// <summary>
	/// Grants a one-time reward of half the current level's threshold, e.g. 440 xp at level 2, and
	/// sets the rated flag before the award so it cannot repeat; the rate button and
	/// WaitAndCloseRateWindow both end here.
	/// </summary>
	private void ratedDone(){

		if (PlayerPrefs.GetInt (IS_APP_RATED_KEY) == 0) {
			PlayerPrefs.SetInt (IS_APP_RATED_KEY, 1);
			incPlayerXp((int)(0.5f * xpArray [PlayerPrefs.GetInt (playerLevelKey) - 1]));
		}
		rateWindow.SetActive (false);
		menuOverlay.SetActive (false);
		joystick.SetActive (true);
		resumeRunning ();
	}

	/// <summary>
	/// Moves the quest number at which the prompt reappears three quests later, e.g. from 3 to 6.
	/// </summary>
	public void rateLater(){
		int rateId = PlayerPrefs.GetInt (QUEST_ID_RATE);
		rateId = rateId + 3;
		PlayerPrefs.SetInt (QUEST_ID_RATE, rateId);
		GA.API.Design.NewEvent("App will be rated later");
		rateWindow.SetActive (false);
		menuOverlay.SetActive (false);
		joystick.SetActive (true);
		resumeRunning ();
	}

	private void showRateWindow(){
		pauseGame ();
		menuOverlay.SetActive (true);
		rateWindow.SetActive (true);
		joystick.SetActive(false);
	}

	public void hideQuestFinishedWindow(){
		menuOverlay.SetActive (false);
		questDoneWindow.SetActive (false);
		joystick.SetActive(true);
		resumeRunning ();
		// After a quest, the rate window opens once the quest counter reaches QUEST_ID_RATE, which
		// Start sets to 3 on first run, until ratedDone marks the app rated.
		if (PlayerPrefs.GetInt (IS_APP_RATED_KEY) == 0) {
			int quest_number = PlayerPrefs.GetInt (QUEST_NUMBER_KEY);
			int quest_id_rate = PlayerPrefs.GetInt (QUEST_ID_RATE);
			if (quest_number >= quest_id_rate) {
				showRateWindow ();
			}
		}
	}

	private void clearStats(){
		PlayerPrefs.SetInt (playerLevelKey, 0);
		PlayerPrefs.SetInt (playerXpKey, 0);
		PlayerPrefs.SetInt (playerStatPtsKey, 0);
		PlayerPrefs.SetInt (healthPtsKey, 0);
		PlayerPrefs.SetInt (attackPtsKey, 0);
		PlayerPrefs.SetInt (speedPtsKey, 0);
		PlayerPrefs.SetInt (QUEST_NUMBER_KEY, 0);
		PlayerPrefs.SetInt (tipKey, 0);
	}

	/// <summary>
	/// loadTips must run before showTip, which indexes tips by currenTipIndex.
	/// </summary>
	private void startTutorial(){
		loadTips();
		joystick.SetActive (false);
		tutorialWindow.SetActive (true);
		pauseGame ();
		isTutorialOn = true;
		showTip ();
	}

	/// <summary>
	/// Storing 1 under tipKey stops checkTutorial from starting the tutorial again on later loads.
	/// </summary>
	public void endTutorial(){
		joystick.SetActive (true);
		tutorialWindow.SetActive (false);
		resumeRunning ();
		isTutorialOn = false;
		if (currentArrowIndex >= 0) {
			arrows [currentArrowIndex].SetActive (false);
		}
		PlayerPrefs.SetInt (tipKey, 1);
	}

	private void showTip(){
		TutorialTip tip = tips [currenTipIndex];
		tutoriaText.text = tip.TipText  ;
		int arrowIndex = tip.ArrowIndex;

		if (arrowIndex != currentArrowIndex) {//if arrow should be changed
			if(currentArrowIndex >= 0) {//Hide Arrow by current index
				arrows [currentArrowIndex].SetActive (false);
			}
			currentArrowIndex = arrowIndex; //Set the New arrow Index

			if(currentArrowIndex >= 0) {//Show new Arrow by index
				arrows [currentArrowIndex].SetActive (true);
			}
		}
	}

	/// <summary>
	/// Advances one step; the Next button is hidden on the last tip, and a call past the last one
	/// ends the tutorial.
	/// </summary>
	public void nextTip(){
		currenTipIndex++;
		if (currenTipIndex < tips.Length) {
			showTip();
			if(currenTipIndex == tips.Length - 1){
				tutorialBtnNext.SetActive(false);
			}
		} else {
			endTutorial ();
		}
	}

	public void checkTutorial(){
		int wasShowen = PlayerPrefs.GetInt(tipKey);
		if (wasShowen == 0) {
			startTutorial ();
		}
	}

	// Use this for initialization
	void Start () {

		// First run only: the rate prompt is scheduled for quest 3.
		if (PlayerPrefs.GetInt (IS_FIRST_RUN_KEY) == 0) {
			PlayerPrefs.SetInt (IS_FIRST_RUN_KEY, 1);
			//Set Timer for rate quest
			PlayerPrefs.SetInt (QUEST_ID_RATE, 3);
		}
		statBtnUnderlay.gameObject.SetActive (false);
		checkLevel ();
		player = GameObject.FindGameObjectWithTag ("Player");
		// Handlers go on static events, so they outlive this object; OnDestroy removes each one,
		// which matters on restartGame's scene reload, where a new instance subscribes again.
		VictimAI.updVictimBar += updateBar;
		VictimAI.incXp += incPlayerXp;
		QuestManager.incXp += incPlayerXp;
		QuestManager.showQuestDoneWindow += showQuestFinishedWindow;
		MainCharController.updPlayerBar += updatePlayerBar;
		MainCharController.hideBar += hideVictimBar;
		MainCharController.showBar += showVictimBar;
		MainCharController.updateScore += updateScore;
		MainCharController.showEndGame += showEndGame;
		hideVictimBar ();
		updatePlayerBar ();
		menuOverlay.SetActive (false);
		menuBox.SetActive (false);
		isGameRunning = true;
		isVictimBarActive = false;
		winOverlay.SetActive (false);
		updateLabels ();
		checkSound ();
		UnityAnalytics.CustomEvent ("Game Start", new Dictionary<string, object>{});
		// Redraws the xp bar and level label from saved values, after checkLevel has ensured a
		// level of at least 1.
		incPlayerXp (0);
		updateIconLevel ();
		// The tutorial check runs 0.3 seconds of game time later rather than inside Start.
		StartCoroutine (WaitAndCheckTutorial (0.3f));
		AdsManager.initInterstitial ();
	}

	/// <summary>
	/// Pulses the stat button's highlight alpha between about 0.2 and 1, changing it by
	/// Time.deltaTime, so each half of the cycle takes roughly 0.8 seconds of scaled time and the
	/// pulse stops while the game is paused.
	/// </summary>
	private void checkUnderlayUpdate(){

		if (fadeOut == true) {
			if (statBtnUnderlay.color.a <= 0.2f) {
				fadeOut = false;
			}
		} 

		if (fadeOut == false) {
			if (statBtnUnderlay.color.a >= 1f) {
				fadeOut = true;
			}
		}

		if (fadeOut == true) {
			statBtnUnderlay.color = new Color (1f, 1f, 1f, statBtnUnderlay.color.a - Time.deltaTime);
		} else {
			statBtnUnderlay.color = new Color (1f, 1f, 1f, statBtnUnderlay.color.a + Time.deltaTime);
		}
	}

	/// <summary>
	/// The highlight shows from a level-up until the stat screen is opened.
	/// </summary>
	void Update(){
		if (showNewAlert) {
			statBtnUnderlay.gameObject.SetActive (true);
			checkUnderlayUpdate ();
		} else {
			statBtnUnderlay.gameObject.SetActive (false);
		}
	}

	void OnDestroy(){
		VictimAI.updVictimBar -= updateBar;
		VictimAI.incXp -= incPlayerXp;
		QuestManager.incXp -= incPlayerXp;
		QuestManager.showQuestDoneWindow -= showQuestFinishedWindow;
		MainCharController.updPlayerBar -= updatePlayerBar;
		MainCharController.hideBar -= hideVictimBar;
		MainCharController.showBar -= showVictimBar;
		MainCharController.updateScore -= updateScore;
		MainCharController.showEndGame -= showEndGame;
	}

}
