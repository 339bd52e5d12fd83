/*
 * Keeps one persistent analytics object and forwards screen, event and level reports to a
 * GoogleAnalyticsV3 component found among its children. In play mode, Awake makes the first
 * instance the shared one and destroys any later duplicate. The tracker is looked up in Awake only
 * in edit mode and otherwise in Start, so the send methods need Start to have run.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BBAnalytics : MonoBehaviour
{
    private static BBAnalytics _sharedAnalytics = null;
    
    public static BBAnalytics sharedAnalytics
    {
        get {
            return _sharedAnalytics;
        }
    }
    
    protected GoogleAnalyticsV3 googleAnalytics;
    
    public virtual void Awake()
    {
        if (Application.isPlaying)
        {
            if (_sharedAnalytics != null && _sharedAnalytics != this)
            {
                Destroy(gameObject);
                return;
            }
            _sharedAnalytics = this;
            gameObject.transform.position = Vector3.zero;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            gameObject.transform.position = Vector3.zero;
            googleAnalytics = gameObject.GetComponentInChildren<GoogleAnalyticsV3>();
            updateInfo();
        }
    }
    
    public void Start()
    {
        gameObject.name = "BBAnalytics";
        gameObject.transform.position = Vector3.zero;
        if (googleAnalytics == null)
        {
            googleAnalytics = gameObject.GetComponentInChildren<GoogleAnalyticsV3>();
            updateInfo();
        }
    }
    
    public void updateInfo()
    {
    }

    public void sendScreen(string name)
    {
        googleAnalytics.LogScreen(name);
    }
    
    public void sendEventWithCategory(string category, string action, string label, long value = 0)
    {
        googleAnalytics.LogEvent(category, action, label, value);
    }
    
    /// <summary>
    /// All level reports share the category "Level", with action Start, Finish or Fail, the level
    /// name as label and value 0.
    /// </summary>
    public void sendStartLevel(string level)
    {
        googleAnalytics.LogEvent("Level", "Start", level, 0);
    }
    
    public void sendFinishLevel(string level)
    {
        googleAnalytics.LogEvent("Level", "Finish", level, 0);
    }
    
    public void sendFailLevel(string level)
    {
        googleAnalytics.LogEvent("Level", "Fail", level, 0);
    }
}
