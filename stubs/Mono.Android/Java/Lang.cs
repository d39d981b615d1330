// Stands in for Java.Lang of Mono.Android: the peer object every Android type derives from, the
// exceptions 002 catches, and the small reflection API MainActivity reads the push token through.
// There is no Java VM: a peer is a plain .NET object and its Handle is whatever it was built with.
using System;
using System.Reflection;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        public Object()
        {
        }

        /// <summary>The activation constructor the runtime uses; the handle is only kept.</summary>
        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        public Class Class => new Class(GetType());

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static implicit operator Object(int value) => new Integer(value);

        public static implicit operator Object(bool value) => new Boolean(value);

        public static explicit operator bool(Object value) => ((Boolean)value).BooleanValue();

        public static explicit operator int(Object value) => ((Integer)value).IntValue();

    }

    public sealed class Boolean : Object
    {
        private readonly bool _value;

        public Boolean(bool value)
        {
            _value = value;
        }

        public bool BooleanValue() => _value;

        public override string ToString() => _value ? "true" : "false";

        public override bool Equals(object obj) => obj is Boolean other && other._value == _value;

        public override int GetHashCode() => _value ? 1 : 0;
    }

    public sealed class Integer : Object
    {
        private readonly int _value;

        public Integer(int value)
        {
            _value = value;
        }

        public int IntValue() => _value;

        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => obj is Integer other && other._value == _value;

        public override int GetHashCode() => _value;
    }

    /// <summary>A Java string boxed as a peer.</summary>
    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? string.Empty;
        }

        public override string ToString() => _value;

        public override bool Equals(object obj) => obj is String other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }

    public interface ICharSequence : IJavaObject
    {
    }

    /// <summary>A class seen through .NET reflection, Java bean names mapped to .NET ones.</summary>
    public sealed class Class : Object
    {
        private readonly Type _type;

        internal Class(Type type)
        {
            _type = type;
        }

        /// <summary>"getX" finds a method GetX or, failing that, the getter of a property X.</summary>
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            var types = Array.ConvertAll(parameterTypes ?? new Class[0], c => c._type);
            var pascal = name.Length == 0 ? name : char.ToUpperInvariant(name[0]) + name.Substring(1);
            var method = _type.GetMethod(name, types) ?? _type.GetMethod(pascal, types);
            if (method == null && types.Length == 0 && name.StartsWith("get", StringComparison.Ordinal) && name.Length > 3)
                method = _type.GetProperty(name.Substring(3))?.GetGetMethod();
            if (method == null)
                throw new NoSuchMethodException(_type.FullName + "." + name);
            return new Reflect.Method(method);
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }

    public class NullPointerException : RuntimeException
    {
        public NullPointerException(string message) : base(message)
        {
        }
    }

    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message)
        {
        }
    }

    public static class Math
    {
        public static int Abs(int a) => System.Math.Abs(a);
        public static float Abs(float a) => System.Math.Abs(a);
        public static double Abs(double a) => System.Math.Abs(a);
        public static int Max(int a, int b) => System.Math.Max(a, b);
        public static float Max(float a, float b) => System.Math.Max(a, b);
        public static double Max(double a, double b) => System.Math.Max(a, b);
        public static int Min(int a, int b) => System.Math.Min(a, b);
        public static float Min(float a, float b) => System.Math.Min(a, b);
        public static double Min(double a, double b) => System.Math.Min(a, b);
    }

    /// <summary>The process's memory as the .NET runtime counts it.</summary>
    public sealed class Runtime : Object
    {
        private static readonly Runtime Instance = new Runtime();

        private Runtime()
        {
        }

        public static Runtime GetRuntime() => Instance;

        public long TotalMemory() => GC.GetGCMemoryInfo().HeapSizeBytes;

        /// <summary>
        /// Max keeps the result from going negative: GetGCMemoryInfo describes the last collection,
        /// so the heap size it gives can be below the bytes now in use, before any collection or
        /// after much allocation since one.
        /// </summary>
        public long FreeMemory() => System.Math.Max(0, TotalMemory() - GC.GetTotalMemory(false));

        /// <summary>
        /// This is the memory the GC may use on this machine or container, not a heap limit set for
        /// the process as Java's MaxMemory reports.
        /// </summary>
        public long MaxMemory() => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        private readonly MethodInfo _method;

        internal Method(MethodInfo method)
        {
            _method = method;
        }

        /// <summary>Returns the result boxed as a peer (a string becomes a Java string).</summary>
        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args)
        {
            // An exception the invoked method throws comes out wrapped in .NET's
            // TargetInvocationException, not Java's InvocationTargetException.
            var result = _method.Invoke(_method.IsStatic ? null : receiver, args);
            // An int or bool result becomes a Java string of its text, where Java reflection gives
            // an Integer or a Boolean.
            return result as Java.Lang.Object ?? (result == null ? null : new Java.Lang.String(result.ToString()));
        }
    }
}
