/*
 * Deletes all elements returned by the injected provider in one call, or shows the configured
 * information message when the provider yields nothing.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Common
{
    public class InsertedRaftersDeleter
    {
        private DocumentContainer _docH;
        private string _messageNoInsertedFound;
        private IProvider<List<Element>> _projectGirdersProvider;

        public InsertedRaftersDeleter(DocumentContainer docH, string messageNoInsertedFound, IProvider<List<Element>> projectGirdersProvider)
        {
            _docH = docH;
            _messageNoInsertedFound = messageNoInsertedFound;
            _projectGirdersProvider = projectGirdersProvider;
        }

        /// <summary>
        /// Returns true only when the provider yields at least one element and the deletion call
        /// completes. A null or empty list shows the message and returns false. Any exception from
        /// providing, deleting or showing the message is caught and also returns false.
        /// </summary>
        public bool DeleteAll()
        {
            try
            {
                var girders = _projectGirdersProvider.Provide();
                if (!CollectionUtils.IsNullOrEmptyIList(girders))
                {
                    DocumentUtils.DeleteElements(girders, _docH.Doc);
                    return true;
                }
                else
                {
                    MessageBoxUtilities.ShowMessage1(_messageNoInsertedFound, MessageBoxIcon.Information, true, false);
                }
            }
            catch { }
            return false;
        }
    }
}
