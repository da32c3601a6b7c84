/// <summary>
/// A lazily created singleton called when a module is entered. It sends a screen event named after
/// the module, then asks PluginManager for an interstitial unless showAd is false or ads were
/// removed.
/// </summary>
public class ModuleManager
{
    static ModuleManager m_Instance;
    public static ModuleManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new ModuleManager();
            }
            return m_Instance;
        }
    }

    AnalyticsSDKScript m_analytics = new AnalyticsSDKScript();

    public void EnterModule(string module, bool showAd = true)
    {
        m_analytics.SendScreenEvent(module);
        if (showAd && !PluginManager.Instance.IsAdRemovedByIAP)
        {
            PluginManager.Instance.ShowInterstitialAd();
        }
    }
}
