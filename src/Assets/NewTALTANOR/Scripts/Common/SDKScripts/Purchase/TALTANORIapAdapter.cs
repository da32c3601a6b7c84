/*
 * Forwards in-app purchase requests, through a lazily created singleton, to the Java purchase
 * helper that AndroidHelper caches. Query and restore share one Java method and differ only by a
 * boolean: true for query, false for restore. Purchases and subscriptions pass a SKU and its type
 * as two strings. The two info queries first turn their C# string arrays into Java String arrays
 * with javaArrayFromCS.
 */
using UnityEngine;

	public class TALTANORIapAdapter
	{
		
		private static TALTANORIapAdapter _instance;

		static string _methodSetGameObjName = "setGameObjName";

		static string _methodQueryNative = "onQuery_Native";

		static string _methodPurchaseNative = "onPurchase_Native";

		static string _methodQueryProductsInfo = "queryProductsInfo";

		static string _methodQuerySubscriptionInfo = "querySubscriptionInfo";

		static string _methodSubscription = "onSbuscription_Native";

		public static TALTANORIapAdapter getInstance()
		{
			if (_instance == null)
			{
				_instance = new TALTANORIapAdapter();
			}
			return _instance;
		}

	public void setGameObjectName(string name){
		AndroidHelper.getIapManagerAndroidObject().Call(_methodSetGameObjName,new object[]{name});
	}

	public void restore(){
		AndroidHelper.getIapManagerAndroidObject().Call(_methodQueryNative,new object[]{false});
	}

	public void query(){
		AndroidHelper.getIapManagerAndroidObject().Call(_methodQueryNative,new object[]{true});
	}

	public void purchase(string sku,string skuType){
		AndroidHelper.getIapManagerAndroidObject().Call(_methodPurchaseNative,new object[]{sku,skuType});
	}

	public void queryProductsInfo(string[]skus){

		AndroidHelper.getIapManagerAndroidObject().Call(_methodQueryProductsInfo,new object[]{javaArrayFromCS(skus)});
	}

	public void subscription(string sku, string skuType){
		AndroidHelper.getIapManagerAndroidObject().Call(_methodSubscription,new object[]{sku,skuType});
	}

	public void querySuscriptionInfo(string[] skuPrefixs){
		AndroidHelper.getIapManagerAndroidObject().Call(_methodQuerySubscriptionInfo,new object[]{javaArrayFromCS(skuPrefixs)});
	}

	/// <summary>
	/// Builds a java.lang.String[] of the same length through java.lang.reflect.Array.newInstance
	/// and fills it slot by slot with Array.set. An empty input gives an empty Java array; a null
	/// input throws at values.Length.
	/// </summary>
	private AndroidJavaObject javaArrayFromCS(string[] values) {
		AndroidJavaClass arrayClass = new AndroidJavaClass("java.lang.reflect.Array");
		AndroidJavaObject arrayObject = arrayClass.CallStatic<AndroidJavaObject>("newInstance",new AndroidJavaClass("java.lang.String"),values.Length);
		
		for (int i = 0; i < values.Length; ++i) {
			arrayClass.CallStatic("set", arrayObject, i, new AndroidJavaObject("java.lang.String", values[i]));

		}
		
		return arrayObject;
	}
}
