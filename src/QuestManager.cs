/*
 * Runs a fixed chain of hunting quests, with progress stored as questNumber in PlayerPrefs.
 * VictimAI asks through events for the current victim type and quest type, and reports each kill.
 * Matching kills are counted until the quest's target is met. Then the stored number advances and
 * experience and the done window are raised.
 */
using UnityEngine;

/// <summary>
/// The hunting quests, one after another: each asks for a number of kills of one victim type and pays
/// experience. The stored questNumber counts the quests done.
/// </summary>
public class QuestManager : MonoBehaviour {
	public enum QuestType { None, Hunt }

	private class Quest {
		public VictimAI.VictimType victimType;
		public int kills;
		public int rewardXp;

		public Quest(VictimAI.VictimType victimType, int kills, int rewardXp){
			this.victimType = victimType;
			this.kills = kills;
			this.rewardXp = rewardXp;
		}
	}

	/// <summary>
	/// Ordered: the stored questNumber indexes this array directly.
	/// </summary>
	private static readonly Quest[] quests = {
		new Quest (VictimAI.VictimType.Sheep, 1, 150),
		new Quest (VictimAI.VictimType.Deer, 2, 300),
		new Quest (VictimAI.VictimType.Ram, 3, 450),
		new Quest (VictimAI.VictimType.Panther, 2, 600),
		new Quest (VictimAI.VictimType.Spider, 2, 800),
		new Quest (VictimAI.VictimType.Boss, 1, 1500)
	};

	private const string questNumberKey = "questNumber";
	/// <summary>
	/// Kept only in this instance, unlike questNumber, so partial progress starts from zero when a
	/// new QuestManager is created.
	/// </summary>
	private int kills;

	public delegate void IncXp(int ammount);
	public static event IncXp incXp;

	public delegate void ShowQuestDoneWindow(string reward);
	public static event ShowQuestDoneWindow showQuestDoneWindow;

	void Start () {
		VictimAI.currenVictimType += currentVictimType;
		VictimAI.currenQuestType += currentQuestType;
		VictimAI.checkQuestKill += checkQuestKill;
	}

	// null once every quest is done
	private Quest currentQuest(){
		int questNumber = PlayerPrefs.GetInt (questNumberKey);
		// Any stored value of 6 or more means every quest is done.
		return questNumber < quests.Length ? quests [questNumber] : null;
	}

	private VictimAI.VictimType currentVictimType(){
		Quest quest = currentQuest ();
		return quest != null ? quest.victimType : VictimAI.VictimType.None;
	}

	private QuestType currentQuestType(){
		return currentQuest () != null ? QuestType.Hunt : QuestType.None;
	}

	private void checkQuestKill(VictimAI.VictimType type){
		Quest quest = currentQuest ();
		if (quest == null || quest.victimType != type) {
			return;
		}
		kills++;
		// For example, the deer quest needs 2 kills: the second deer resets the count, advances
		// questNumber from 1 to 2 and pays 300 xp. The number advances before the events are
		// raised, so their handlers already see the next quest.
		if (kills == quest.kills) {
			kills = 0;
			PlayerPrefs.SetInt (questNumberKey, PlayerPrefs.GetInt (questNumberKey) + 1);
			incXp (quest.rewardXp);
			showQuestDoneWindow (quest.rewardXp.ToString ());
		}
	}

	void OnDestroy(){
		VictimAI.currenVictimType -= currentVictimType;
		VictimAI.currenQuestType -= currentQuestType;
		VictimAI.checkQuestKill -= checkQuestKill;
	}
}
