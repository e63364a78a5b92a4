// Stand-in for UnityEngine's AndroidJavaObject and AndroidJavaClass: each call is dispatched by
// Java class name to the small stand-ins of the device in stubs/Device.cs (Stubs.Device), which
// record it and answer as the phone would. Unknown calls return default values.
using System;
using Stubs;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string _className;
        /// <summary>The stand-in Java object this wraps (the class's static side for an AndroidJavaClass).</summary>
        public JavaStandIn Target { get; }
        public string ClassName => _className;

        public AndroidJavaObject(string className, params object[] args)
            : this(className, Device.NewObject(className, args)) { }
        internal AndroidJavaObject(string className, JavaStandIn target)
        {
            _className = className;
            Target = target;
        }

        public void Call(string methodName, params object[] args) => Device.Invoke(Target, methodName, args);
        public T Call<T>(string methodName, params object[] args) => As<T>(Device.Invoke(Target, methodName, args));
        public void CallStatic(string methodName, params object[] args) => Device.Invoke(Device.StaticSide(_className), methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => As<T>(Device.Invoke(Device.StaticSide(_className), methodName, args));

        public T Get<T>(string fieldName) => As<T>(Target.Fields.TryGetValue(fieldName, out var v) ? v : null);
        public void Set<T>(string fieldName, T val) => Target.Fields[fieldName] = val;
        public T GetStatic<T>(string fieldName)
        {
            var s = Device.StaticSide(_className);
            return As<T>(s.Fields.TryGetValue(fieldName, out var v) ? v : null);
        }
        public void SetStatic<T>(string fieldName, T val) => Device.StaticSide(_className).Fields[fieldName] = val;

        public void Dispose() { }

        static T As<T>(object r)
        {
            if (r is T t) return t;
            if (r == null) return default;
            try { return (T)Convert.ChangeType(r, typeof(T), System.Globalization.CultureInfo.InvariantCulture); }
            catch (Exception) { return default; }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, Device.StaticSide(className)) { }
    }
}
