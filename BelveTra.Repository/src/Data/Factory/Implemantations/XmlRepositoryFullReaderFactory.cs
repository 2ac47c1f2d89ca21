/*
 * Builds a repository for a single file: Construct creates an XmlFullReader<T> on filePath, then
 * wraps it in a new XmlFileRepository<T> given the same path, that reader and null as its third
 * argument, returning it as IRepository<T>. Each call yields fresh instances.
 */
#region Usings
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Repository.Data.Xml.Implemantations;
using BelveTra.Repository.Data.Xml.Interfaces;
#endregion
namespace BelveTra.Repository.Data.Factory.Implemantations
{
    public class XmlRepositoryFullReaderFactory<T> : IFactory<IRepository<T>, string> where T : class
    {
        #region Methods
        public IRepository<T> Construct(string filePath)
        {
            IXmlReader<T> reader = new XmlFullReader<T>(filePath);
            return new XmlFileRepository<T>(filePath, reader, null);
        }
        #endregion
    }
}
