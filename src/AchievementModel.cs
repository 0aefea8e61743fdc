/*
 * Stores achievements in the local SQLite database and syncs them with the server through Client.
 * UnlockAchievement updates the local row before it posts, so the row stays unlocked even when the
 * post fails.
 */
using SQLite4Unity3d;
using UnityEngine;

public class AchievementModel : MonoBehaviour
{

    private Client manager;

    /// <summary>
    /// The response body is thrown away, and only the success flag reaches the caller.
    /// </summary>
    public void LoadAchievements(System.Action<bool> onComplete) {
        Client.Get("/achievements", (request, success) =>
        {
            onComplete(success);
        });
    }

    public void UnlockAchievement(Achievement achievement, System.Action<bool> onComplete)
    {
        achievement.Unlocked = true;
        SQLiteConnection db = DataService.GetConnection();
        db.Update(achievement);

        Client.Post("/achievements", achievement, (request, success) =>
        {
            onComplete(success);
        });
    }

    public TableQuery<Achievement> GetAchievements() {
        return DataService.GetConnection().Table<Achievement>();
    }

    public Achievement GetAchievementByKey(string key) {
        SQLiteConnection db = DataService.GetConnection();
        // First throws when no achievement has the given key, so callers must pass a key that
        // exists.
        return db.Table<Achievement>().Where(x => x.Key.Equals(key)).First();
    }

}
