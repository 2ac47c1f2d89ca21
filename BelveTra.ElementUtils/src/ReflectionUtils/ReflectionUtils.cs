/*
 * Copies field values between objects by reflection and walks object graphs through their property
 * getters to collect every reachable instance of a requested type. The static helpers in
 * ReflectionUtils either copy fields directly, or create a searcher, call its FindProperties once
 * on the root and return the searcher's _found list. ReflectionUtilsGeneric ends cycles with an
 * identity-based visited set. ReflectionUtilsFramingMissingTypesReport keeps no visited set and
 * relies on a depth counter; it also descends into selected non-public fields of types whose
 * assembly-qualified name starts with "Ac.". Exceptions are swallowed throughout, so failures show
 * up as partial copies or shorter result lists rather than errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace BelveTra.ElementUtils.ReflectionUtils
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// Makes a shallow copy: a new T from its parameterless constructor receives every instance
        /// field GetFields returns for T, so reference fields in the copy point at the same objects
        /// as the source. Private fields of T's base classes are not returned by GetFields and keep
        /// their constructor values. If any field read or write throws, the source object itself is
        /// returned instead of a copy.
        /// </summary>
        public static T CloneObject<T>(T cloneThisObject)
            where T : new()
        {
            T cloned = new T();
            try
            {
                FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                foreach (FieldInfo field in fields)
                {
                    field.SetValue(cloned, field.GetValue(cloneThisObject));
                }
            }
            catch
            {
                cloned = cloneThisObject;
            }
            return cloned;
        }

        /// <summary>
        /// Copies the instance fields GetFields returns for T from cloneThisObject into the
        /// existing copyToThis, so both then share the same referenced objects. An exception stops
        /// the copy at the failing field, and fields written before it stay overwritten.
        /// </summary>
        public static void CloneObject<T>(T copyToThis, T cloneThisObject)
            where T : new() 
        {
            try
            {
                FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                foreach (FieldInfo field in fields)
                {
                    field.SetValue(copyToThis, field.GetValue(cloneThisObject));
                }
            }
            catch
            {
                copyToThis = cloneThisObject;
            }
        }

        /// <summary>
        /// Copies the base-type state of baseClass into derivedClass. The first loop takes TBase's
        /// own fields plus its inherited non-private ones. The loop up the BaseType chain then
        /// picks up private fields of every ancestor, which GetFields on TBase does not return, so
        /// some inherited fields are written twice with the same value. A single exception silently
        /// ends the whole copy.
        /// </summary>
        public static void CopyBaseClassValuesToDerivedClass<TBase, TDerived>(TBase baseClass, TDerived derivedClass)
            where TDerived : TBase
        {
            try
            {
                FieldInfo[] fields = typeof(TBase).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                foreach (FieldInfo field in fields)
                {
                    field.SetValue(derivedClass, field.GetValue(baseClass));
                }

                var baseType = typeof(TBase).BaseType;
                while (baseType != null)
                {
                    foreach (FieldInfo field in baseType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                    {
                        field.SetValue(derivedClass, field.GetValue(baseClass));
                    }
                    baseType = baseType.BaseType;
                }

            }
            catch { }
        }
        
        /// <summary>
        /// Copies only the fields GetFields returns for TBase, with no type constraint between the
        /// two objects. Each field has its own try, so a field that cannot be set on derivedClass,
        /// such as when derivedClass is not of the field's declaring type, is skipped and the rest
        /// still copy.
        /// </summary>
        public static void CopyBaseClassValues<TBase, TDerived>(TBase baseClass, TDerived derivedClass)
        {
            try
            {
                FieldInfo[] fields = typeof(TBase).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                foreach (FieldInfo field in fields)
                {
                    try
                    {
                        field.SetValue(derivedClass, field.GetValue(baseClass));
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns every object of type T reachable from obj through public property getters, obj
        /// included, in the order first met. An exception escaping the search discards the partial
        /// list and returns an empty one.
        /// </summary>
        public static List<T> FindPropertiesOfType<T>(object obj)
            where T : class
        {
            try
            {
                var searcher = new ReflectionUtilsGeneric<T>();
                searcher.FindProperties(obj);

                return searcher._found;
            }
            catch
            {
            }

            return new List<T>();
        }

        /// <summary>
        /// Works like FindPropertiesOfType but uses the depth-limited searcher starting at depth 0,
        /// so objects more than 21 steps from obj are never examined.
        /// </summary>
        public static List<T> FindPropertiesOfTypeFramingMissingTypesReport<T>(object obj)
                    where T : class
        {
            try
            {
                var searcher = new ReflectionUtilsFramingMissingTypesReport<T>();
                searcher.FindProperties(obj, 0);

                return searcher._found;
            }
            catch
            {
            }

            return new List<T>();
        }
    }


    /// <summary>
    /// Depth-first searcher whose _found accumulates matches across calls; _visited is never
    /// cleared, so each search needs a fresh instance.
    /// </summary>
    public class ReflectionUtilsGeneric<T>
   where T : class
    {
        public List<T> _found = new List<T>();

        /// <summary>
        /// Holds the reference-type objects already entered, keyed by identity, so shared or cyclic
        /// references are walked only once.
        /// </summary>
        private readonly HashSet<object> _visited = new HashSet<object>(new ReferenceComparer());

        /// <summary>
        /// Compares by reference and by the runtime identity hash, so a type that overrides Equals
        /// or GetHashCode cannot make two distinct objects look alike, or change its hash while it
        /// sits in the set.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            int IEqualityComparer<object>.GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        public void FindProperties(object obj)
        {
            if (obj == null)
            {
                return;
            }

            // Value types are not recorded because each boxed copy is a new object and would never
            // match. They are still searched, to whatever depth their own properties reach.
            if (!obj.GetType().IsValueType && !_visited.Add(obj))
            {
                return;
            }

            // A match is recorded before the Revit check below, so Revit DB objects of type T are
            // collected even though their properties are not walked.
            if (obj is T)
            {
                _found.Add(obj as T);
            }

            var objType = obj.GetType();

            if (objType.AssemblyQualifiedName.Contains("Autodesk.Revit.DB"))
            {
                return;
            }

            // GetProperties with no flags returns public instance and static properties.
            var properties = objType.GetProperties();

            foreach (PropertyInfo property in properties)
            {
                try
                {
                    // Primitive and string properties are never read, and neither is any property
                    // named AllAvailableConfigurations.
                    if (!property.PropertyType.IsPrimitive && property.PropertyType != typeof(string) &&
                        property.Name != "AllAvailableConfigurations")
                    {
                        var value = property.GetValue(obj, null);

                        if (value != null)
                        {
                            // An IList is expanded into its items, each searched on its own; the
                            // list object itself is not passed on, so a list that is itself a T is
                            // not recorded when reached through a property.
                            var coll = value as IList;
                            if (coll != null)
                            {
                                foreach (var item in coll)
                                {
                                    FindProperties(item);
                                }
                            }
                            else
                            {
                                FindProperties(value);
                            }
                        }
                    }
                }
                catch
                { }
            }
        }
    }

    /// <summary>
    /// Depth-limited variant in which counter is the number of property or field steps from the
    /// root. No visited set is kept, so an object reachable along several paths is recorded once
    /// per path, and cycles end only at the depth limit.
    /// </summary>
    public class ReflectionUtilsFramingMissingTypesReport<T>
    where T : class
    {
        /// <summary>
        /// Static entry point that searches for T0 with a new searcher; the class's own T plays no
        /// part in it.
        /// </summary>
        public static List<T0> FindPropertiesOfType<T0>(object obj)
         where T0 : class
        {
            try
            {
                var searcher = new ReflectionUtilsFramingMissingTypesReport<T0>();
                searcher.FindProperties(obj, 0);

                return searcher._found;
            }
            catch
            {
            }

            return new List<T0>();
        }

        public List<T> _found = new List<T>();

        public void FindProperties(object obj, int counter)
        {
            // Depth 21 and beyond is not examined; the direct adds below keep T-typed values met
            // at that depth.
            if (counter > 20)
            {
                return;
            }

            // ElementId values are dropped before the type test, so they are never collected, even
            // when T is ElementId.
            if (obj == null || obj is Autodesk.Revit.DB.ElementId)
            {
                return;
            }

            if (obj is T)
            {
                _found.Add(obj as T);
            }

            var objType = obj.GetType();

            // Types whose assembly-qualified name contains Autodesk.Revit.DB or System.Windows are
            // collected if they match, but not walked.
            if (objType.AssemblyQualifiedName.Contains("Autodesk.Revit.DB") ||
                objType.AssemblyQualifiedName.Contains("System.Windows"))
            {
                return;
            }

            // Unlike the generic searcher, this reads non-public instance properties too, but no
            // static ones.
            var properties = objType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (PropertyInfo property in properties)
            {
                try
                {
                    if (property.PropertyType.IsPrimitive || property.PropertyType == typeof(string))
                    {
                        continue;
                    }

                    try
                    {
                        if (property.Name == "AllAvailableConfigurations")
                        {
                            continue;
                        }

                        var value = property.GetValue(obj, null);

                        if (value != null)
                        {
                            var counterNew = counter + 1;
                            var coll = value as IList;
                            if (coll != null)
                            {
                                foreach (var item in coll)
                                {
                                    FindProperties(item, counterNew);
                                }
                            }
                            else
                            {
                                // When counterNew is 21, the recursive call returns at the depth
                                // check without testing the value, so a property declared exactly
                                // as T is added here instead. Example: at counter 20, a T-typed
                                // property value is added here and the call with 21 does nothing.
                                if (property.PropertyType == typeof(T) && counterNew > 20)
                                {
                                    _found.Add(value as T);
                                }
                                FindProperties(value, counterNew);
                            }
                        }
                    }
                    catch
                    { }
                }
                catch
                { }
            }

            try
            {
                // Besides properties, types whose assembly-qualified name starts with "Ac." have
                // their non-public instance fields walked, but only up to depth 7. Only fields
                // whose type also starts with "Ac." and whose type text matches one of the three
                // tests below are followed.
                if (objType.AssemblyQualifiedName.StartsWith("Ac."))
                {
                    if (counter > 7)
                    {
                        return;
                    }

                    var fields = objType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);

                    foreach (FieldInfo field in fields)
                    {
                        try
                        {
                            if (!field.FieldType.AssemblyQualifiedName.StartsWith("Ac."))
                            {
                                continue;
                            }

                            if (field.FieldType.Name.Contains("CommonTypeInfoBaseVM") ||
                                    field.FieldType.ToString().Contains(".LayeredTypes") ||
                                    field.FieldType.ToString().Contains("OriginalTypeInfoNotFoundInCurrentProject"))
                            {
                                if (field.FieldType.IsPrimitive || field.FieldType == typeof(string))
                                {
                                    continue;
                                }

                                if (field.IsPublic)
                                {
                                    continue;
                                }

                                try
                                {
                                    var value = field.GetValue(obj);

                                    if (value != null)
                                    {
                                        var counterNew = counter + 1;
                                        var coll = value as IList;
                                        if (coll != null)
                                        {
                                            foreach (var item in coll)
                                            {
                                                FindProperties(item, counterNew);
                                            }
                                        }
                                        else
                                        {
                                            if (field.FieldType == typeof(T) && counterNew > 20)
                                            {
                                                _found.Add(value as T);
                                            }
                                            FindProperties(value, counterNew);
                                        }
                                    }
                                }
                                catch
                                { }
                            }
                        }
                        catch
                        { }
                    }
                }
            }
            catch
            { }
        }
    }
}
