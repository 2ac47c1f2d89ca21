/*
 * Extends the whole-file reader with an ordered list of other IXmlReader sources, which are
 * consulted only when the main file yields nothing. Each fallback is asked in list order, and the
 * first non-null item ends the search; that item can optionally be written back through the
 * inherited SerializeItem. Errors inside the lookup are swallowed, so callers see either an item
 * or null.
 */
using BelveTra.Repository.Data.Xml.Interfaces;
using BelveTra.Utilities;
using SerializationUtils = BelveTra.Utilities.SerializationUtils;
using System.Collections.Generic;

namespace BelveTra.Repository.Data.Xml.Implemantations
{
    /// <summary>
    /// Tries the main file first, then each fallback reader in order; the first non-null result
    /// wins.
    /// </summary>
    public class XmlFullReaderAdditionalReaders<T> : XmlFullReader<T> where T : class
    {
        /// <summary>
        /// Kept as a separate copy because the base class field is private, and it holds the same
        /// value.
        /// </summary>
        private bool _checkForCanDeserialize;
        List<IXmlReader<T>> _additionalReaders;
        private bool _serializeOnResult;

        public XmlFullReaderAdditionalReaders(string repositoryPath, List<IXmlReader<T>> additionalReaders, bool serializeOnResult, bool checkForCanDeserialize) : base(repositoryPath, checkForCanDeserialize)
        {
            _serializeOnResult = serializeOnResult;
            _checkForCanDeserialize = checkForCanDeserialize;
            _additionalReaders = additionalReaders;
        }

        public override T DeserializeItem()
        {
            var result = default(T);
            // An exception from the main read skips every fallback. An exception from a fallback
            // stops the loop and returns null. A failed write-back still returns the item already
            // found.
            try
            {
                if (InputOutputUtilities.FileExists(XmlFilePath))
                {
                    result = SerializationUtils.Serializer.DeserializeXml(typeof(T), XmlFilePath, false, _checkForCanDeserialize) as T;
                }

                if (result == null && !_additionalReaders.IsNullOrEmptyIList())
                {
                    foreach (var additionalReader in _additionalReaders)
                    {
                        result = additionalReader.DeserializeItem();
                        if (result != null)
                        {
                            if (_serializeOnResult)
                            {
                                // Optionally copies the fallback result into the main file so
                                // later loads find it there.
                                SerializeItem(result);
                            }
                            break;
                        }
                    }
                }
            }
            catch { }
            return result;
        }
    }
}
