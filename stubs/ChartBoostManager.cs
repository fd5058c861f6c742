// Stand-in for the game's wrapper of Chartboost reward-video ads; ads are not rebuilt.
public class ChartBoostManager : UnityEngine.MonoBehaviour
{
    public static ChartBoostManager Instance { get; } = new ChartBoostManager();

    public void ShowRewardVideo()
    {
        UnityEngine.Debug.Log("Chartboost: reward video shown");
    }
}
