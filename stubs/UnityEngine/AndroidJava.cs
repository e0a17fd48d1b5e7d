// Stand-in for UnityEngine's AndroidJavaObject, AndroidJavaClass and AndroidJavaProxy (Unity engine,
// Android): a Java class is the C# class of the same full name (a plug-in's stand-in; '$' names a
// nested class), whose static methods and fields are reached by reflection.
using System;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		protected readonly Type type;

		public AndroidJavaObject(string className, params object[] args)
		{
			type = Type.GetType(className.Replace('$', '+'));
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}

		public void CallStatic(string methodName, params object[] args)
		{
			type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
		}

		public T GetStatic<T>(string fieldName)
		{
			return (T)type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static).GetValue(null);
		}
	}

	public class AndroidJavaProxy
	{
		public readonly string javaInterface;

		public AndroidJavaProxy(string javaInterface)
		{
			this.javaInterface = javaInterface;
		}
	}
}
