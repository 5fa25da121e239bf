// Stand-in for the storefront SDK's GalaxyManager component: the sign-in and achievements service.
// It never signs in, so StatsAndAchievements stays null and the storefront code takes its own
// "not available" branch.
using UnityEngine;

public class GalaxyManager : MonoBehaviour {
    // The achievements service a signed-in user would get.
    public class AchievementsService {
        public void SetAchievement(string apiKey) { }
        public void ClearAchievement(string apiKey) { }
        public void ResetStatsAndAchievements() { }
    }

    public static GalaxyManager Instance { get; private set; }

    public AchievementsService StatsAndAchievements { get { return null; } }

    void Awake() { Instance = this; }

    void OnDestroy() {
        if (Instance == this) { Instance = null; }
    }
}
