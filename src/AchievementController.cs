/*
 * Shows an unlock panel when an achievement.unlock event arrives, reading which achievement it is
 * from the AchievementUnlocked PlayerPrefs key and then asking AchievementModel to record the
 * unlock.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AchievementController : MonoBehaviour
{
    private AchievementModel achievementModel = null;
    private UnityAction achievementListener = null;

    public GameObject unlockPanel = null;

    public void Start()
    {
        achievementModel = Camera.main.GetComponent<AchievementModel>();
    }

    public void Awake()
    {
        achievementListener = new UnityAction(AchievementUnlocked);
    }

    public void OnEnable()
    {
        EventManager.StartListening("achievement.unlock", achievementListener);
    }

    public void OnDisable()
    {
        EventManager.StopListening("achievement.unlock", achievementListener);
    }

    public void AchievementUnlocked()
    {
        // The event carries no data, so this key is the only source of the achievement; without it
        // the handler does nothing.
        if (!PlayerPrefs.HasKey("AchievementUnlocked")) return;

        var achievement = achievementModel.GetAchievementByKey(PlayerPrefs.GetString("AchievementUnlocked"));
        unlockPanel.GetComponent<UnlockPanel>().UpdateDetails(achievement);
        unlockPanel.SetActive(true);

        // The callback ignores the result, so the panel stays visible whether or not the unlock is
        // recorded.
        achievementModel.UnlockAchievement(achievement, delegate (bool success) {});
    }
}
