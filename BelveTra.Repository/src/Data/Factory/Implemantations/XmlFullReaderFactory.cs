/*
 * Builds a new XmlFullReader<T> over the given repository path on every Construct call, exposing
 * it as IXmlReader<T> through the one-argument factory contract; the class constraint on T matches
 * the reader's.
 */
#region Usings

using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Repository.Data.Xml.Implemantations;
using BelveTra.Repository.Data.Xml.Interfaces;


#endregion
namespace BelveTra.Repository.Data.Factory.Implemantations
{
    public class XmlFullReaderFactory<T> : IFactory<IXmlReader<T>, string> where T : class
    {
        #region Methods
        public IXmlReader<T> Construct(string repositoryPath)
        {
            return new XmlFullReader<T>(repositoryPath);
        }
        #endregion
    }
}
