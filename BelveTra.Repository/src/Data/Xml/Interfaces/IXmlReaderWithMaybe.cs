/*
 * Declares a path-based contract, implemented by XmlPartialReaderWithMaybe: reads return a list or
 * a Maybe, and SerializeItem writes an item into the given file.
 */
#region Usings

using BelveTra.CollectionExtensions;
using System.Collections.Generic;

#endregion
namespace BelveTra.Repository.Data.Xml.Interfaces
{
    public interface IXmlReaderWithMaybe<T>
    {
        #region Methods

        List<T> DeserializeItems(IEnumerable<string> fullPaths);

        Maybe<T> DeserializeItem(string fullPath);

        void SerializeItem(T item, string fullPath);

        #endregion
    }
}
