// Stand-in for the Java.Lang and Java.Interop bindings of .NET for Android that src/Universal/Platforms/Android calls.
// Java objects, their class and its methods (found by their .NET names), and the clock.
using System.Reflection;

namespace Java.Lang
{
    public class Object
    {
        /// <summary>The Java class of this object.</summary>
        public Class Class => new(GetType());

        /// <summary>Java's toString(), as the bindings give a Java.Lang.Object to a string.</summary>
        public static explicit operator string(Object value) => value?.ToString();
    }

    public sealed class String : Object
    {
        readonly string _value;

        public String(string value) => _value = value;

        public override string ToString() => _value;
    }

    public sealed class Class : Object
    {
        readonly Type _type;

        internal Class(Type type) => _type = type;

        /// <summary>The public method of that Java name (getToken is GetToken here); without it NoSuchMethodException, as in Java.</summary>
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            var dotnetName = name.Length == 0 ? name : char.ToUpperInvariant(name[0]) + name[1..];
            var method = _type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == dotnetName && m.GetParameters().Length == (parameterTypes?.Length ?? 0));
            return method != null ? new Reflect.Method(method) : throw new NoSuchMethodException($"{_type.Name}.{name}");
        }

        public override string ToString() => "class " + _type.FullName;
    }

    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message) { }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        readonly MethodInfo _method;

        internal Method(MethodInfo method) => _method = method;

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args) =>
            _method.Invoke(obj, args) switch
            {
                null => null,
                Java.Lang.Object o => o,
                var other => new Java.Lang.String(other.ToString()),
            };
    }
}

namespace Java.Interop
{
    /// <summary>The namespace of the Java interop extensions: src/ imports it and calls none of them.</summary>
    public static class JavaObjectExtensions { }
}
