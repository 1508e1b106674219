// Stand-in for the Unity engine (UnityEngine.AndroidJavaObject, AndroidJavaClass): no Java here; each call prints one line and answers with a named stand-in object.
using System;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		protected readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public void Call(string methodName, params object[] args) { Answer<object>(methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }

		protected T Answer<T>(string member, object[] args)
		{
			Console.WriteLine("AndroidJava: " + className + "." + member + "(" + string.Join(", ", (args ?? new object[0]).Select(a => a == null ? "null" : a.ToString())) + ")");
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className + "." + member);
			if (typeof(T) == typeof(string)) return (T)(object)(className + "." + member);
			// Other return types, such as int or bool, always get their default value (0, false)
			// in this stub.
			return default(T);
		}

		public override string ToString() { return className; }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }

		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
		public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName, null); }
	}
}
