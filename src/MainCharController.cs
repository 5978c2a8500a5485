/*
 * Holds the player's health, attack, speed and score, with stats built from stored upgrade points,
 * and drives movement from the joystick axes. Each running frame it moves the player, refreshes
 * playerPos and picks the victim whose bar is shown. It reports to the HUD through static events
 * and subscribes to the score, save and level-up events of VictimAI and MainCameraScript. Those
 * subscriptions are added in Start and removed in OnDestroy.
 */
using UnityEngine;

/// <summary>
/// The player: health, attack and speed grow with the stat points MainCameraScript stores, the
/// joystick moves it, and the nearest live victim within reach is shown on the victim bar.
/// </summary>
public class MainCharController : MonoBehaviour {
	/// <summary>
	/// Each stored point adds one step: for example, 3 health points give 100 + 20 × 3 = 160
	/// maximum health.
	/// </summary>
	private const float baseHealth = 100f;
	private const float healthStep = 20f;
	private const float baseAttack = 20f;
	private const float attackStep = 5f;
	private const float baseSpeed = 10f;
	private const float speedStep = 1f;

	private const string bestScoreKey = "bestScore";

	public GameObject levelUpEffect;

	private float health;
	private float maxHealth;
	private float attack;
	private float speed;
	private int score;
	/// <summary>
	/// Cleared once, when health first reaches zero, so showEndGame fires only once.
	/// </summary>
	private bool isAlive = true;
	/// <summary>
	/// The victim whose bar is showing, kept so that showBar and hideBar fire only when the nearest
	/// victim changes.
	/// </summary>
	private VictimAI barVictim;

	/// <summary>
	/// These events are raised without a null check, so each needs a subscriber before it fires.
	/// </summary>
	public delegate void UpdPlayerBar();
	public static event UpdPlayerBar updPlayerBar;

	public delegate void HideBar();
	public static event HideBar hideBar;

	public delegate void ShowBar(GameObject victim);
	public static event ShowBar showBar;

	public delegate void UpdateScore(int score);
	public static event UpdateScore updateScore;

	public delegate void ShowEndGame(int score);
	public static event ShowEndGame showEndGame;

	/// <summary>
	/// A static copy of the position, refreshed in Awake and after each move.
	/// </summary>
	public static Vector3 playerPos;

	void Awake () {
		// A key that was never stored reads as 0, which gives the base values.
		maxHealth = baseHealth + healthStep * PlayerPrefs.GetInt ("healthPts");
		health = maxHealth;
		attack = baseAttack + attackStep * PlayerPrefs.GetInt ("attackPts");
		speed = baseSpeed + speedStep * PlayerPrefs.GetInt ("speedPts");
		playerPos = transform.position;
	}

	void Start () {
		VictimAI.incScore += incScore;
		MainCameraScript.savePlayerScore += saveScore;
		MainCameraScript.showLevelUpEffect += showEffect;
		MainCameraScript.hideLevelUpEffect += hideEffect;
		levelUpEffect.SetActive (false);
	}

	public float getHealth(){
		return health;
	}

	public float getMaxHealth(){
		return maxHealth;
	}

	public float getAttack(){
		return attack;
	}

	public bool IsAlive(){
		return isAlive;
	}

	/// <summary>
	/// Current health rises by the same step, so the amount already lost stays the same.
	/// </summary>
	public void incMaxHealth(){
		maxHealth += healthStep;
		health += healthStep;
	}

	public void incAttack(){
		attack += attackStep;
	}

	public void incSpeed(){
		speed += speedStep;
	}

	/// <summary>
	/// Clamped at 0: health 10 taking 25 damage ends at 0 and ends the game.
	/// </summary>
	public void takeDamage(float damage){
		health -= damage;
		if (health < 0) {
			health = 0;
		}
		updPlayerBar ();
		if (health == 0 && isAlive) {
			isAlive = false;
			showEndGame (score);
		}
	}

	public void increaseHealth(float amount){
		health += amount;
		if (health > maxHealth) {
			health = maxHealth;
		}
		updPlayerBar ();
	}

	private void incScore(int ammount){
		score += ammount;
		updateScore (score);
	}

	private void saveScore(){
		if (score > PlayerPrefs.GetInt (bestScoreKey)) {
			PlayerPrefs.SetInt (bestScoreKey, score);
		}
	}

	private void showEffect(){
		levelUpEffect.SetActive (true);
	}

	private void hideEffect(){
		levelUpEffect.SetActive (false);
	}

	// Shows the bar for the nearest live victim within its hit distance, and hides it when none is.
	private void checkVictimBar(){
		VictimAI nearest = null;
		foreach (VictimAI victim in FindObjectsOfType<VictimAI> ()) {
			// Ties keep the first victim found, because the comparison is strict.
			if (victim.IsAlive () && victim.getDiatanceToPlayer () <= victim.getHitDistance ()
			    && (nearest == null || victim.getDiatanceToPlayer () < nearest.getDiatanceToPlayer ())) {
				nearest = victim;
			}
		}
		if (nearest != barVictim) {
			barVictim = nearest;
			MainCameraScript.isVictimBarActive = nearest != null;
			if (nearest != null) {
				showBar (nearest.gameObject);
			} else {
				hideBar ();
			}
		}
	}

	void Update () {
		if (!MainCameraScript.isGameRunning || !isAlive) {
			return;
		}
		Vector3 direction = new Vector3 (Input.GetAxis ("Horizontal"), 0, Input.GetAxis ("Vertical"));
		// The axis values scale speed directly: input (1, 0) at speed 10 moves 10 units a second,
		// and (0.5, 0) moves 5.
		transform.forward = direction;
		GetComponent<CharacterController> ().SimpleMove (direction * speed);
		playerPos = transform.position;
		checkVictimBar ();
	}

	/// <summary>
	/// The events are static, so without this removal a destroyed player would still be called
	/// after a scene reload.
	/// </summary>
	void OnDestroy(){
		VictimAI.incScore -= incScore;
		MainCameraScript.savePlayerScore -= saveScore;
		MainCameraScript.showLevelUpEffect -= showEffect;
		MainCameraScript.hideLevelUpEffect -= hideEffect;
	}
}
