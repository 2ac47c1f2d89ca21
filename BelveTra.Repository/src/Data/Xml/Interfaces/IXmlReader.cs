#region Usings

using System;

#endregion
namespace BelveTra.Repository.Data.Xml.Interfaces
{
    /// <summary>
    /// An interface for Deserializing and Serializing items to and from a file.
    /// </summary>
    public interface IXmlReader<T>
    {
        #region Methods

        T DeserializeItem();

        /// <summary>
        /// Returns whether the item was written.
        /// </summary>
        Boolean SerializeItem(T item);

        #endregion
    }
}
