using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives one animal: an idle/walk cycle, fleeing or charging inside scareDistance, a minimap
/// marker, damage labels and rewards on death. It needs a CharacterController, an Animation
/// component, a "Player" tag, a Canvas, and "DataHolder" and "mapBg" objects.
/// </summary>
public class VictimAI : MonoBehaviour {
	
	public bool showOnMap = true; //is victim shown on minimap on HUD
	public float attackAnimSpeed = 1.0f;
	public float runAnimSpeed = 0.55f;
	
	public AnimationClip idleAnimation;
	public AnimationClip walkAnimation;
	public AnimationClip runAnimation;
	public AnimationClip attackAnimation;
	public AnimationClip deathAnimation;
	
	public int awardedPoints = 730;
	public int awardedXp = 100;
	public float attack = 10.0f;
	public float hitDistance = 4.0f;

	public float scareDistance = 10.0f;
	/// <summary>
	/// Hysteresis: once fleeing, it keeps running until it is past scareDistance plus this, e.g. 10
	/// + 10 = 20 units.
	/// </summary>
	private float runAwayDelta = 10.0f;
	private float straightRunAngle = 15f;
	private float suddenTurnDistance = 5.0f;
	private float rotateDelta = 90f;

	public float playerHealthReward = 15;
	public float walkSpeed = 5.0f;
	public float runSpeed = 8.5f;
	public float maxHealth = 100f;
	private bool isAlive = true; // victim is destroyed after a while after death

	private RectTransform canvas;
	public VictimType victimType;

	public bool canAttack; // bears, spiders

	public enum VictimType { None = 0, Sheep = 1, Ram = 2, Deer = 3, Panther = 4, Leopard = 5, Sabertooth = 6, Spider = 7, Boss = 8 }

	// Delegates for stats sync
	public delegate void IncPlayerScore (int ammount);
	public delegate void IncPlayerXp (int ammount);
	public delegate void CheckQuestKill(VictimType type);

	public delegate void UpdVictimBarActtion (GameObject o);

	public delegate VictimType CurrentVictimType(); 
	public delegate QuestManager.QuestType CurrentQuestType();

	/// <summary>
	/// These events are invoked without null checks, so each needs a subscriber before the victim
	/// takes damage, dies or updates the map.
	/// </summary>
	public static event CurrentVictimType currenVictimType;
	public static event UpdVictimBarActtion updVictimBar;
	public static event CurrentQuestType currenQuestType;
	public static event IncPlayerScore incScore;
	public static event IncPlayerXp incXp;
	public static event CheckQuestKill checkQuestKill;

	public bool IsAlive(){
		return isAlive;
	}
	/// <summary>
	/// mapRadius is in minimap units; the other two are world distances.
	/// </summary>
	private const float mapRadius = 90f;
	private const float radarDistance = 150f;
	private const float maxCheckDistance = 120f;

	// FSM for victim state
	private enum VictimState { Idle, Walking, Running, Attacking }
	private VictimState state;
	private float idleTime; // when idle state is applied 
	private float walkTime; // when walkig state is applied
	private float timeLeft; // when the state should be reevaluated

	private bool isRunningAway;

	// minimap marker vars
	private enum MarkerType { TYPE_NORMAL = 0, TYPE_QUEST = 1 }
	private MarkerType markerType;

	private Text dealDamagePref; // the prefab of the "-..." thing that shows near victim's head
	private GameObject player;
	private float height;
	private float radius;

	private RectTransform mapBg;
	private Image marker;

	private float health;

	public float getMaxHealth(){
		return maxHealth;
	}

	public float getHealth(){
		return this.health;
	}

	// Shows decreasing health effect over victim 
	public void showHealthDecLabel(GameObject obj, int energy, float time) {
		Text label = Instantiate (this.dealDamagePref) as Text;
		label.transform.SetParent (this.canvas);
		label.text = "-" + energy;
		
		Vector3 shootPos = obj.transform.position;
		Vector3 pos = Camera.main.WorldToScreenPoint (shootPos);
		
		label.rectTransform.position = pos;
		
		Destroy (label.gameObject, time);
	}

	public void takeDamage(float damage){

		// Damage is shown truncated to int. Clamping to zero matters because checkDeath tests
		// health == 0 exactly, e.g. 30 - 45 = -15 becomes 0.
		this.health -= damage;

		// show damage thing near victim's head
		this.showHealthDecLabel (base.gameObject, (int)damage, 1.2f);

		// clamp health at zero
		if (this.health < 0) {
			this.health = 0;
		}

		// update victims's bar on top of the head 
		updVictimBar(this.gameObject);
	}
	
	// is victim behing from player , then victim will run perpendically
	private static bool isVictimBehind(Transform player, Transform victim){
		// A positive dot means the victim lies on the side the player faces away from.
		return Vector3.Dot (player.transform.forward, player.position - victim.position) > 0;
	}

	private static bool isVictimRight(Transform player, Transform victim) {
		// A negative dot means the victim is on the player's right.
		return Vector3.Dot (player.transform.right, player.position - victim.position) < 0;
	}

	public float getHitDistance(){
		// Measured from the player's centre, e.g. 4 + RadiusAttack.playerRadius.
		return this.hitDistance + RadiusAttack.playerRadius;
	}

	// Use this for initialization
	void Start () {
		animation [runAnimation.name].speed = runAnimSpeed;
		if (attackAnimation) {
			animation [attackAnimation.name].speed = attackAnimSpeed;
		}
		this.health = this.maxHealth;
		this.canvas = GameObject.FindObjectOfType<Canvas> ().GetComponent<RectTransform>();

		// fetch the "-..." label prefab
		GameObject dataHolder = GameObject.Find("DataHolder");
		// Only the last child's Text is kept, so that child must carry the label prefab.
		foreach (Transform Child in dataHolder.transform) {
			this.dealDamagePref = Child.gameObject.GetComponent<Text>();
		}

		this.state = VictimState.Idle;
		// The int Range excludes its maximum: a walk lasts 3 to 7 clip lengths and an idle 7 to 14
		// seconds.
		this.walkTime = walkAnimation.length * UnityEngine.Random.Range (3, 8);

		this.idleTime = UnityEngine.Random.Range (7, 15);
		this.timeLeft = this.idleTime;

		this.player = GameObject.FindGameObjectWithTag ("Player");

		// load collider data for dying behavior
		CharacterController cc = GetComponent<CharacterController> ();
		this.height = cc.height;
		this.radius = cc.radius;

		this.mapBg = GameObject.Find ("mapBg").GetComponent<RectTransform> ();
		// A boss always starts with the quest icon.
		if (this.victimType == VictimType.Boss) {
			marker = (Image)Instantiate (Resources.Load ("questIcon", typeof(Image)));
		} else {
			marker = (Image)Instantiate (
			                       Resources.Load ("VicMarkerPrefab", typeof(Image)));
			
			if (marker == null) {
				Debug.LogError("Marker is null");
			}
		}
		marker.transform.SetParent(this.mapBg);
		
		marker.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		// Hidden until checkMap finds the victim within range.
		marker.gameObject.SetActive(false);
	}

	void loadRegularMarker(){
		Destroy (marker.gameObject);
		marker = (Image)Instantiate ( Resources.Load ("VicMarkerPrefab", typeof(Image)));
		
		marker.transform.SetParent(this.mapBg);
		
		marker.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		marker.gameObject.SetActive(false);
	}

	void loadQuestMarker(){
		Destroy (marker.gameObject);
		marker = (Image)Instantiate ( Resources.Load ("QuestAnimalMarker", typeof(Image)));
		
		marker.transform.SetParent(this.mapBg);
		
		marker.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		marker.gameObject.SetActive(false);
	}

	void switchToIdle() {
		this.state = VictimState.Idle;
		this.timeLeft = this.idleTime;
	}

	void switchTowalk() {
		this.state = VictimState.Walking;
		this.timeLeft = this.walkTime;

		float angle = UnityEngine.Random.Range (-this.rotateDelta, this.rotateDelta);
		transform.Rotate (0, angle, 0);
	}

	void updateTimer() {
		this.timeLeft -= Time.deltaTime;
	}

	void changeBehavior() {
		// the state time has ended
		if (this.timeLeft <= 0 && !this.isRunningAway) {
			//full circle the FSM
			if (this.state == VictimState.Idle) {
				this.switchTowalk();
			} else {
				this.switchToIdle();
			}
		}
	}

	/// <summary>
	/// Runs after changeBehavior, so the player's proximity overrides the timed state in the same
	/// frame.
	/// </summary>
	void checkIfRuningAway(){
		float distance = Vector3.Distance (transform.position, MainCharController.playerPos);
		MainCharController player = (MainCharController)this.player.GetComponent (typeof(MainCharController));

		if (player.IsAlive ()) { // player is alive
			// bears and spiders
			if(this.canAttack){
				if (distance < this.scareDistance) {
					this.state = VictimState.Attacking;
				} else if (this.state == VictimState.Attacking) {
					this.switchTowalk();
				}
			}else// deers and nerds
			if (distance < this.scareDistance || (this.isRunningAway && distance < this.scareDistance + this.runAwayDelta)) {
				this.state = VictimState.Running;
			} else if (this.state == VictimState.Running) {
				this.switchTowalk();
				this.isRunningAway = false;
			}
		} else { // player is dead and animals shouldn't attack him
			
			// With the player dead, fleeing ends at once, and an attack ends only after its
			// current animation finishes.
			if (this.isRunningAway) {
				this.switchTowalk ();
				this.isRunningAway = false;
			} else if (this.state == VictimState.Attacking
			           && !animation.IsPlaying (attackAnimation.name)) {
				this.switchTowalk();
			}
		}
	}

	Vector3 getPerpendicularRunDir() {
		Vector3 victimForward = this.transform.forward;
		Vector3 playerForward = this.player.transform.forward;
		Vector3 normal = transform.TransformDirection(Vector3.up);

		Vector3 cross;
		if (VictimAI.isVictimRight (this.player.transform, this.transform)) {
			// Cross(up, forward) points along the player's right, so a victim on the right runs
			// further out to that side; the reversed cross points left.
			cross = Vector3.Cross(normal, playerForward); // first
		} else {
			cross = Vector3.Cross(playerForward, normal); // second
		}
		// smooth perpendicular to confuse the player
		return Vector3.Lerp (victimForward, cross, Time.deltaTime / 3);
	}

	public float getDiatanceToPlayer(){
		return Vector3.Distance (transform.position, MainCharController.playerPos);
	}

	void checkDeath() {
		
		// The isAlive guard grants the rewards and events only once.
		if (this.health == 0 && isAlive) {
			
			MainCharController player = (MainCharController)this.player.GetComponent(typeof(MainCharController));
			player.increaseHealth(this.playerHealthReward);
			
			incScore (this.awardedPoints);
			incXp (this.awardedXp);
			
			checkQuestKill(this.victimType);
			
			this.animation.Play(this.deathAnimation.name);
			
			CharacterController cc = GetComponent<CharacterController>();
			// Removing the controller lets the corpse sink through the ground in Update.
			Destroy(cc);
			
			Destroy(marker.gameObject);
			isAlive = false;
		}
	}

	void handleRunningState() {

		GameObject player = GameObject.FindGameObjectWithTag ("Player");
		
		Vector3 victimForward = this.transform.forward;
		Vector3 playerForward = player.transform.forward;
		
		// defer to FSM's forward
		Vector3 newForward = this.transform.forward;
		
		float angleDelta = Vector3.Angle (victimForward, playerForward);
		bool isBehind = VictimAI.isVictimBehind (player.transform, this.transform);
		
		if (isBehind) {
			newForward = getPerpendicularRunDir ();
		} else if (angleDelta <= this.straightRunAngle) {
			
			// Smoothly moderate speed changes
			newForward = Vector3.Lerp (victimForward, playerForward, Time.deltaTime / 2.0f);
		} else {
			// pick perpendicular direction to better confuse the player
			newForward = this.getPerpendicularRunDir ();
		}
		
		float distance = Vector3.Distance (transform.position, MainCharController.playerPos);
		// if player has got too close for comfort
		if (distance < this.suddenTurnDistance) {
			newForward = this.getPerpendicularRunDir ();
		}
		
		// start the running program
		if (!this.isRunningAway) {
			this.isRunningAway = true;		
			newForward = playerForward;
		}
		
		// do the running
		this.transform.forward = newForward;
		CharacterController controller = GetComponent<CharacterController> ();
		controller.SimpleMove (transform.forward * this.runSpeed);

		if (!animation.IsPlaying (this.runAnimation.name)) {
			animation.Play (this.runAnimation.name);
		}
	}
	
	void checkMap() {

		// change marker if quest type matches victim type
		if (currenVictimType() == this.victimType && this.markerType != MarkerType.TYPE_QUEST) {
			this.markerType = MarkerType.TYPE_QUEST;
			
			this.loadQuestMarker();
		}
		
		// change back to regular marker
		if (currenVictimType() != this.victimType && this.markerType == MarkerType.TYPE_QUEST) {
			this.markerType = MarkerType.TYPE_NORMAL;
			
			this.loadRegularMarker();
		}
		
		// decide dinstance that is checked in order to show victim on the minimap
		float distance = this.getDiatanceToPlayer ();
		float checkDistance = radarDistance;
		
		// A boss or the quest target is shown at any distance: checkDistance stretches to the
		// distance itself, so the marker sits on the map rim (e.g. 300/300 * 90 = 90).
		if (this.victimType == VictimType.Boss || currenVictimType() == this.victimType) {
			if (distance >= radarDistance) {
				checkDistance = distance;
			}
		}
		
		// Fade quest markers over the 500 units
		// beyond the radar distance
		if (currenVictimType() == this.victimType && distance >= radarDistance) {
			// Example: distance 400 gives extra 250, so alpha is 0.5 + 0.15 = 0.65. From 650 on,
			// alpha stays at 0.15.
			float extraDistance = distance - radarDistance;
			if (extraDistance > 500f){
				extraDistance = 500f;
			}
			
			float alpha = 1f - extraDistance / 500f;
			this.marker.color = new Color(1f, 1f, 1f, alpha + 0.15f);
		}
		
		// show marker on the minimap of victim if it within the radar
		if (distance <= checkDistance) {
			this.marker.gameObject.SetActive (true);
			
			Vector3 diff = transform.position - this.player.transform.position;
			// World XZ maps onto map XY.
			Vector3 normalizedPosition = new Vector3(diff.x, diff.z, 0.0f);
			normalizedPosition.Normalize();
			
			// Example: 75 units away with radar 150 gives 75/150 * 90 = 45 from the centre.
			float mapPosition = distance/checkDistance * VictimAI.mapRadius;
			normalizedPosition *= mapPosition;
			this.marker.transform.localPosition = normalizedPosition;
		} else {
			this.marker.gameObject.SetActive(false);
		}
	}
	
	// Update is called once per frame
	void Update () {
		// easy escape from any state upon game end
		if (!MainCameraScript.isGameRunning) {
			// While the game is not running, everything freezes, including sinking corpses.
			return;
		}

		// Called before the isAlive test so a kill is handled in the same frame.
		this.checkDeath ();
		
		// if victim is dead 
		if (!this.isAlive) {

			// destroy victim game object after some time
			if (this.transform.position.y < -(this.height + this.radius)) {
				Destroy (base.gameObject, 5f);
			} else if (!animation.IsPlaying(this.deathAnimation.name)){
				// Make victims fall into the ground after they are dead
				this.transform.Translate(new Vector3(0, -0.01f, 0), Space.World);
			}
			return;
		}
		
		if (this.showOnMap) {
			this.checkMap();
		}
		
		float distance = this.getDiatanceToPlayer ();
		
		// Victim is far away, no distance processing is required, it wont be live for enormous distances
		if (distance > maxCheckDistance) {
			return;
		}
		
		this.updateTimer ();
		
		this.changeBehavior ();
		
		this.checkIfRuningAway ();
		
		switch(this.state){
			
		case VictimState.Idle:
			if (!animation.isPlaying) {
				animation.Play (this.idleAnimation.name);
			}
			break;
			
		case VictimState.Walking:

			CharacterController controller = GetComponent<CharacterController> ();
			controller.SimpleMove (transform.forward * this.walkSpeed);
			if (!animation.IsPlaying (this.walkAnimation.name)) {
				animation.Play (this.walkAnimation.name);
			}
			break;
			
		case VictimState.Running:
			this.handleRunningState ();
			
			break;
			
		case VictimState.Attacking:
			
			Vector3 toPlayer = this.player.transform.position - this.transform.position;
			float dist = Vector3.Distance(this.transform.position, MainCharController.playerPos);
			if (dist < this.getHitDistance()) {
				// Damage is dealt once per attack animation, at its start.
				if (!animation.IsPlaying(this.attackAnimation.name)){
					animation.Play(this.attackAnimation.name);
					MainCharController player = this.player.GetComponent<MainCharController>();
					player.takeDamage(this.attack);
				}
				
			} else if(!animation.IsPlaying(this.attackAnimation.name)) {
				
				// rotate slightly to meet player
				this.transform.forward = Vector3.Lerp(this.transform.forward, toPlayer, Time.deltaTime);
				
				CharacterController controller2 = GetComponent<CharacterController>();
				controller2.SimpleMove(transform.forward * this.runSpeed);
				
				if (!animation.IsPlaying(this.runAnimation.name)) {
					animation.Play(this.runAnimation.name);
				}
			}
			this.transform.LookAt(this.player.transform);
			break;
		}
	}
	void OnDestroy(){
		animation.Stop ();
	}
}
