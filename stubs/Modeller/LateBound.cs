// Stand-in of the LORVILOR Modeller program: late-bound object base (members reachable as over IDispatch).
using System;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Modeller
{
    // Every Modeller object derives from this. Its COM members are the non-public instance methods and
    // properties of the derived class; they are found by name ignoring case, like IDispatch, so a
    // parameterless method can be read as a property (`db` and `db()`), and `ref` arguments are written back.
    public abstract class LateBound : DynamicObject
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            MethodInfo method = findMethod(binder.Name, args.Length);
            if (method == null)
            {
                PropertyInfo property = GetType().GetProperty(binder.Name, Flags | BindingFlags.IgnoreCase);
                if (property != null && args.Length == 0)
                {
                    result = property.GetValue(this);
                    return true;
                }
                throw new COMException("Unknown name: " + binder.Name, unchecked((int)0x80020006));
            }
            result = call(method, args);
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            PropertyInfo property = GetType().GetProperty(binder.Name, Flags | BindingFlags.IgnoreCase);
            if (property != null)
            {
                result = property.GetValue(this);
                return true;
            }
            MethodInfo method = findMethod(binder.Name, 0);
            if (method == null)
            {
                throw new COMException("Unknown name: " + binder.Name, unchecked((int)0x80020006));
            }
            result = call(method, new object[0]);
            return true;
        }

        private MethodInfo findMethod(string name, int argCount)
        {
            return GetType().GetMethods(Flags)
                .Where(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.DeclaringType != typeof(object))
                .FirstOrDefault(m =>
                {
                    ParameterInfo[] ps = m.GetParameters();
                    return argCount <= ps.Length && ps.Skip(argCount).All(p => p.HasDefaultValue);
                });
        }

        private object call(MethodInfo method, object[] args)
        {
            ParameterInfo[] ps = method.GetParameters();
            object[] values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                values[i] = i < args.Length ? convert(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
            }
            object result;
            try
            {
                result = method.Invoke(this, values);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            for (int i = 0; i < args.Length; i++)
            {
                if (ps[i].ParameterType.IsByRef)
                {
                    args[i] = values[i];
                }
            }
            return result;
        }

        private static object convert(object value, Type type)
        {
            if (type.IsByRef)
            {
                type = type.GetElementType();
            }
            if (value is DispatchWrapper wrapper)
            {
                value = wrapper.WrappedObject;
            }
            if (value == null || type == typeof(object) || type.IsInstanceOfType(value))
            {
                return value;
            }
            try
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException)
            {
                throw new COMException("Type mismatch: " + value, unchecked((int)0x80020005));
            }
        }

        // The error LORVILOR raises for a failed call.
        internal static COMException error(string message)
        {
            return new COMException(message, unchecked((int)0x80004005));
        }
    }
}
