/*
 * Plain stand-in for Unity's bridge to Android's Java objects. There is no Java here: a class's
 * static fields hold what the host put into them, and a call goes to the same-named public method
 * of the host's object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly object javaObject;

        internal AndroidJavaObject(object javaObject)
        {
            this.javaObject = javaObject;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return (T)Invoke(methodName, args);
        }

        private object Invoke(string methodName, object[] args)
        {
            MethodInfo method = javaObject == null ? null : javaObject.GetType().GetMethod(methodName);
            if (method == null)
            {
                throw new Exception("No method " + methodName);
            }
            return method.Invoke(javaObject, args);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        private static readonly Dictionary<string, object> statics = new Dictionary<string, object>();
        private readonly string className;

        public AndroidJavaClass(string className) : base(null)
        {
            this.className = className;
        }

        /// <summary>
        /// Throws when nothing was put into the field, as on a machine without Android.
        /// </summary>
        public T GetStatic<T>(string fieldName)
        {
            object value;
            if (!statics.TryGetValue(className + "." + fieldName, out value))
            {
                throw new Exception("No static field " + fieldName + " in " + className);
            }
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(value) : (T)value;
        }

        /// <summary>
        /// Host: puts a value into a static field of this class.
        /// </summary>
        public void SetStatic<T>(string fieldName, T value)
        {
            statics[className + "." + fieldName] = value;
        }
    }
}
