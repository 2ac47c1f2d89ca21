/*
 * Caches one element's parameter values by name, together with the names the element turned out
 * not to have.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parameters
{
    /// <summary>
    /// Parameter values of one element kept in memory, and the names the element does not have.
    /// </summary>
    public class ElementsParametersMap
    {
        public Dictionary<string, object> InstanceParameters { get; } = new Dictionary<string, object>();

        private readonly HashSet<string> _nonExisting = new HashSet<string>();

        public object GetParameter(string name)
        {
            object value;
            // A null name, an unknown name and a stored null all return null, so a null result
            // does not tell them apart.
            return name != null && InstanceParameters.TryGetValue(name, out value) ? value : null;
        }

        public bool IsParameterNonExistingOnElement(string name)
        {
            return _nonExisting.Contains(name);
        }

        public void SetParameter(string name, object value, bool existsOnElement)
        {
            InstanceParameters[name] = value;
            // The value is stored whatever existsOnElement says; only membership in the
            // non-existing set follows the latest call for that name.
            if (existsOnElement) _nonExisting.Remove(name);
            else _nonExisting.Add(name);
        }
    }
}
