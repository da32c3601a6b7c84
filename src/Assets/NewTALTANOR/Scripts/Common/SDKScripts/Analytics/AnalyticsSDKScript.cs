/*
 * Exposes the analytics bridge to game code behind a platform check. On Android every method
 * passes its arguments unchanged to the TALTANORAnalyticsAdapter singleton, which calls the Java
 * analytics manager; elsewhere the calls do nothing. The three SendEvent overloads choose between
 * an action/label event, a category/action/label event with a long value, and a named event
 * carrying a string dictionary that the adapter turns into a Java map. Sessions start per type or
 * all at once and end with EndSession.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnalyticsSDKScript
{

    public void StartSession(int types)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            TALTANORAnalyticsAdapter.getInstance().startSession(types);
        }
    }

    public void StartAllSessions()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            TALTANORAnalyticsAdapter.getInstance().startAllSession();
        }
    }


    public void EndSession()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            TALTANORAnalyticsAdapter.getInstance().endSession();
        }
    }


    /// <summary>
    /// The two-string and four-argument overloads both reach the same Java method name, told apart
    /// only by how many arguments they pass.
    /// </summary>
    public void SendEvent(string action, String label)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            TALTANORAnalyticsAdapter.getInstance().sendEvent(action, label);
        }
    }


    /// <summary>
    /// @param category 
    /// @param action 
    /// @param label 
    /// @param value 
    /// </summary>
    public void SendEvent(String category, String action, String label, long value)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            TALTANORAnalyticsAdapter.getInstance().sendEvent(category, action, label, value);
        }
    }

    /// <summary>
    /// @param screenName
    /// </summary>
    public void SendScreenEvent(String screenName)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            TALTANORAnalyticsAdapter.getInstance().sendScreen(screenName);
        }
    }

    /// <summary>
    /// @param eventName
    /// @param data
    /// </summary>
    public void SendEvent(String eventName, Dictionary<string, String> data)
    {
        // The dictionary is copied entry by entry into a Java HashMap before the Java method runs.
        if (Application.platform == RuntimePlatform.Android)
        {
            TALTANORAnalyticsAdapter.getInstance().sendEventByMap(eventName, data);
        }
    }

    /// <summary>
    /// @param name 
    /// </summary>
    public void SendSubAppName(String name)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            TALTANORAnalyticsAdapter.getInstance().sendSubAppName(name);
        }
    }

    public void SetDebugMode(bool bIsDebug)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            TALTANORAnalyticsAdapter.getInstance().setDebugMode(bIsDebug);
        }
    }

    public bool GetDebugMode()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return TALTANORAnalyticsAdapter.getInstance().getDebugMode();
        }

        // Off Android the answer is a fixed true, not a stored setting, and SetDebugMode has no
        // effect there.
        return true;
    }
    
    public void SetUserProperty(string key, string value)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            TALTANORAnalyticsAdapter.getInstance().setUserProperty(key, value);
        }
    }
}
