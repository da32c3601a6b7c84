/*
 * Relays analytics calls from C# to the Java analytics manager over JNI. A lazily created
 * singleton keeps the Java method names as static strings. Each method fetches the Java object
 * that AndroidHelper caches and calls the matching method, with its arguments boxed in an object
 * array; calls with no Java arguments pass an empty array. Only sendEventByMap needs a conversion:
 * javaMapFromDic builds a java.util.HashMap from the C# dictionary first. getDebugMode is the one
 * call that reads a result back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


	public class TALTANORAnalyticsAdapter
	{
		
		static string _methodStartSession = "startSession";

		static string _methodStartAllSession = "startAllSessions";

		static string _methodEndSession = "endSession";

		static string _methodSendEvent = "sendEvent";

		static string _methodSendScreen = "sendScreenEvent";

		static string _methodSetDebugMode = "setDebugMode";

		static string _methodGetDebugMode = "getDebugMode";

		static string _methodSetGameObjName = "setGameObjName";
		
		static string _methodSendEventByMap = "sendEventByMap";

		static string _methodSetSubAppName = "setSubAppName";

		static string _methodSetUserPropery = "setUserProperties";

	
		private TALTANORAnalyticsAdapter()
		{
			
		}
		
		private static TALTANORAnalyticsAdapter _instance;
		
		private string _gameObjName;
		
		/// <summary>
		/// Builds the instance on first use and returns that same one afterwards.
		/// </summary>
		public static TALTANORAnalyticsAdapter getInstance()
		{
			if (_instance == null)
			{
				_instance = new TALTANORAnalyticsAdapter();
			}
			return _instance;
		}

        /// <summary>
        /// @param type 
        /// </summary>
        public void startSession(int type)
        {

            AndroidHelper.getAnalyticsManagerAndroidObject().Call(_methodStartSession, new object[] { type });
        }

        public void startAllSession()
        {
            AndroidHelper.getAnalyticsManagerAndroidObject().Call(_methodStartAllSession, new object[0]);
        }


        /// <summary>
        /// end Current Session
        /// </summary>
        public void endSession()
        {
            AndroidHelper.getAnalyticsManagerAndroidObject().Call(_methodEndSession, new object[0]);
        }


        /// <summary>
        /// @param action 
        /// @param label 
        /// </summary>
        public void sendEvent(string action, String label)
        {

            AndroidHelper.getAnalyticsManagerAndroidObject().Call(_methodSendEvent, new object[] { action, label });

        }


        /// <summary>
        /// @param category 
        /// @param action 
        /// @param label 
        /// @param value 
        /// </summary>
        public void sendEvent(String category, String action, String label, long value)
        {
            // Uses the same Java method name as the two-string overload. The Java side gets four
            // arguments, the last boxed from a C# long.
            AndroidHelper.getAnalyticsManagerAndroidObject().Call(_methodSendEvent, new object[] { category, action, label, value });
        }

        /// <summary>
        /// @param name 
        /// </summary>
        public void sendSubAppName(String name) {
            AndroidHelper.getAnalyticsManagerAndroidObject().Call(_methodSetSubAppName, new object[] { name });
        }

		/// <summary>
        /// @param eventName  
        /// @param dic 
        /// </summary>
		public void sendEventByMap (String eventName, Dictionary<String, String> dic)
		{
			// A new Java map is built for each call and is not disposed here.
			AndroidHelper.getAnalyticsManagerAndroidObject ().Call (_methodSendEventByMap, new object[] { eventName, javaMapFromDic (dic) });
		}

		/// <summary>
        /// @param screenName  
        /// </summary>
		public void sendScreen (String screenName)
		{

			AndroidHelper.getAnalyticsManagerAndroidObject ().Call (_methodSendScreen, new object[] { screenName });
		}

		/// <summary>
        /// @param debug 
        /// </summary>
		public void setDebugMode (bool debug)
		{
			AndroidHelper.getAnalyticsManagerAndroidObject ().Call (_methodSetDebugMode, new object[]{ debug });
		}

        /// <summary>
        /// @return debugMode 
        /// </summary>
        public bool getDebugMode()
        {
            return AndroidHelper.getAnalyticsManagerAndroidObject().Call<bool>(_methodGetDebugMode, new object[0]);
        }

        /// <summary>
        /// @param name 
        /// </summary>
        public void setGameObjName(String name)
        {
            AndroidHelper.getAnalyticsManagerAndroidObject().Call(_methodSetGameObjName, new object[] { name });
        }

		/// <summary>
		/// Copies a C# string dictionary into a new java.util.HashMap, wrapping each key and value
		/// as a Java String. The put method ID is looked up once and reused for every entry, and
		/// the args array is refilled for each entry. An empty dictionary gives an empty map; a
		/// null one throws at the foreach.
		/// </summary>
		private AndroidJavaObject javaMapFromDic(Dictionary<string, string> dic){
			AndroidJavaObject map = new AndroidJavaObject("java.util.HashMap");
			
			// The signature string is the JNI form of put(Object, Object) returning Object, which
			// is why the call goes through CallObjectMethod.
			IntPtr methodPut = AndroidJNIHelper.GetMethodID(map.GetRawClass(),
			                                                "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
			object[] args = new object[2];
			foreach (KeyValuePair<string, string> kvp in dic) {
				// The key and value wrappers are disposed after each put. The Java map holds its
				// own references, so the entry stays in it.
				using (AndroidJavaObject k = new AndroidJavaObject("java.lang.String", kvp.Key))
				{
					using (AndroidJavaObject v = new AndroidJavaObject("java.lang.String", kvp.Value))
					{
						args[0] = k;
						args[1] = v;
						// Calls put through raw JNI on the map's raw object. The previous value
						// that put returns is ignored.
						AndroidJNI.CallObjectMethod(map.GetRawObject(),
						                            methodPut, AndroidJNIHelper.CreateJNIArgArray(args));
					}
				}
			}
			
			return map;
		}

		
		public void setUserProperty(string property, string name){
			AndroidHelper.getAnalyticsManagerAndroidObject ().Call (_methodSetUserPropery, new object[] {property,name});
		}
	}
