/*
 * Keeps a document container and host layout split settings; the constructor is the only place
 * either field is assigned, and the class exposes neither of them.
 */
using BelveTra.ElementExtentions;
using BelveTra.SplitExtentions;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance;
using BelveTra.SplitExtentions.SplitBusinessLogic;
using BelveTra.SplitExtentions.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;
using BelveTra.Utilities;

namespace BelveTra.SplitExtentions.SplitManagers
{
    /// <summary>
    /// Holds the document container and split settings passed to the constructor.
    /// </summary>
    public class HostSplitMSplitter
    {
        DocumentContainer _docH;
        HostLayoutSplitSettings _splitSettingsRepository;

        public HostSplitMSplitter(DocumentContainer docH, HostLayoutSplitSettings splitSettingsRepository)
        {
            // Arguments are stored as given, with no null check, so a null container or settings
            // object is kept without error.
            _docH = docH;
            _splitSettingsRepository = splitSettingsRepository;

        }

    }
}
