// Stand-in of the Unity engine (not Unity itself): the Android JNI bridge. In place of a Java VM, calls reach the
// Java-side stand-ins the host registered by class name (UnityHost.RegisterJava); with none registered they throw,
// as Unity does off Android. AndroidJNI / AndroidJNIHelper and the raw pointers are here for the compiler only.
using System;

namespace UnityEngine
{
	public class AndroidJavaException : Exception { public AndroidJavaException(string message) : base(message) { } }

	public class AndroidJavaObject : IDisposable
	{
		public string className { get; private set; }
		public AndroidJavaObject(string className, params object[] args) : this(className, true)
		{
			Send(this, "<init>", args);
		}
		internal AndroidJavaObject(string className, bool lookup)
		{
			this.className = className;
			Handler();
		}

		// looked up at each call, so that an object kept in a static field reaches the stand-in registered now
		Func<AndroidJavaObject, string, object[], object> Handler()
		{
			Func<AndroidJavaObject, string, object[], object> handler;
			if (!UnityHost.java.TryGetValue(className, out handler))
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			return handler;
		}
		protected object Send(AndroidJavaObject self, string member, object[] args) { return Handler()(self, member, args ?? new object[0]); }
		static T As<T>(object r)
		{
			if (r == null) return default(T);
			if (r is T) return (T)r;
			return (T)Convert.ChangeType(r, typeof(T));
		}

		public void Call(string methodName, params object[] args) { Send(this, methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return As<T>(Send(this, methodName, args)); }
		public T Get<T>(string fieldName) { return As<T>(Send(this, fieldName, new object[0])); }
		public void CallStatic(string methodName, params object[] args) { Send(null, methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return As<T>(Send(null, methodName, args)); }
		public T GetStatic<T>(string fieldName)
		{
			object r = Send(null, fieldName, new object[0]);
			if (r == null && typeof(T) == typeof(AndroidJavaObject)) r = new AndroidJavaObject(className, true);
			return As<T>(r);
		}
		public IntPtr GetRawObject() { return IntPtr.Zero; }
		public IntPtr GetRawClass() { return IntPtr.Zero; }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, true) { }
	}

	public struct jvalue { public IntPtr l; }

	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature = "", bool isStatic = false) { throw new AndroidJavaException("JNI is not available"); }
		public static jvalue[] CreateJNIArgArray(object[] args) { throw new AndroidJavaException("JNI is not available"); }
	}

	public static class AndroidJNI
	{
		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { throw new AndroidJavaException("JNI is not available"); }
	}
}
