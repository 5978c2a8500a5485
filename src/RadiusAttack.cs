using UnityEngine;

/// <summary>
/// The attack button: hits every live victim within its hit distance of the player.
/// </summary>
public class RadiusAttack : MonoBehaviour {
	public static float playerRadius;

	void Awake () {
		playerRadius = GetComponent<CharacterController> ().radius;
	}

	public void attack(){
		MainCharController player = GetComponent<MainCharController> ();
		if (!MainCameraScript.isGameRunning || !player.IsAlive ()) {
			return;
		}
		foreach (VictimAI victim in FindObjectsOfType<VictimAI> ()) {
			if (victim.IsAlive () && victim.getDiatanceToPlayer () <= victim.getHitDistance ()) {
				victim.takeDamage (player.getAttack ());
			}
		}
	}
}
