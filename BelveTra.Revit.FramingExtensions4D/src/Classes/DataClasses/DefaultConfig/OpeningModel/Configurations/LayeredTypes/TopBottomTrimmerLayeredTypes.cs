/*
 * Declares a generic layered-types container whose items must derive from SerializedType; its only
 * behaviour comes from LayeredTypes, and its sole member is a constructor.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.ElementUtils;
using BelveTra.Repository;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes
{
    /// <summary>
    /// Specialisation of LayeredTypes kept as its own type. It adds no members of its own.
    /// </summary>
    public class TopBottomTrimmerLayeredTypes<T> : LayeredTypes<T> where T : SerializedType
    {

        /// <summary>
        /// The constructor only chains to the base one. XmlSerializer needs a public parameterless
        /// constructor like this to create an instance when reading XML.
        /// </summary>
        public TopBottomTrimmerLayeredTypes()
            : base()
        {
         
        }

      
    }
}
