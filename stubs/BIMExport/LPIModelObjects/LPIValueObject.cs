// Replacement of LORVILOR's BIMExport library (small working replacement): value equality and deep copies of model objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BIMExport.LPIModelObjects
{
    public interface Copyable
    {
        object deepCopy();
    }

    // Base of the data objects: two objects are equal when they are of the same type and all their public
    // properties are equal (collections element by element); deepCopy copies collections and Copyable parts.
    public abstract class LPIValueObject : Copyable
    {
        public virtual object deepCopy()
        {
            object copy = MemberwiseClone();
            for (Type t = GetType(); t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(copy, copyValue(f.GetValue(this)));
                }
            }
            return copy;
        }

        static object copyValue(object value)
        {
            switch (value)
            {
                case Copyable c:
                    return c.deepCopy();
                case Array a:
                    var array = (Array)a.Clone();
                    if (a.Rank == 1)
                    {
                        for (int i = 0; i < a.Length; i++)
                        {
                            array.SetValue(copyValue(a.GetValue(i)), i);
                        }
                    }
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(copyValue(item));
                    }
                    return newList;
                default:
                    return value;
            }
        }

        IEnumerable<object> values()
        {
            return GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                            .OrderBy(p => p.Name)
                            .Select(p => p.GetValue(this));
        }

        static bool valueEquals(object a, object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (a == null || b == null)
            {
                return false;
            }
            if (!(a is string) && a is IEnumerable ea && b is IEnumerable eb)
            {
                return ea.Cast<object>().SequenceEqual(eb.Cast<object>(), ValueComparer.instance);
            }
            return a.Equals(b);
        }

        static int valueHash(object a)
        {
            if (a == null)
            {
                return 0;
            }
            if (!(a is string) && a is IEnumerable e)
            {
                int hash = 17;
                foreach (object item in e)
                {
                    hash = hash * 31 + valueHash(item);
                }
                return hash;
            }
            return a.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && values().SequenceEqual(((LPIValueObject)obj).values(), ValueComparer.instance);
        }

        public override int GetHashCode()
        {
            return valueHash(values().Prepend(GetType().Name));
        }

        class ValueComparer : IEqualityComparer<object>
        {
            public static readonly ValueComparer instance = new ValueComparer();

            public new bool Equals(object a, object b)
            {
                return valueEquals(a, b);
            }

            public int GetHashCode(object a)
            {
                return valueHash(a);
            }
        }
    }

    public abstract class LPIUniqueIdObject : LPIValueObject
    {
    }
}
