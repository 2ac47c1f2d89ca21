/*
 * Trimmer version of the layered type collection. It adds public option fields for extending sill
 * and header, inserting support or additional studs when extended, and allowing unequal left and
 * right trimmers. Only ExtendSillHeaderIfAvailable defaults to true.
 */
using System.Xml.Serialization;
using BelveTra.Repository;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using BelveTra.Revit.UnitUtilities;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes
{
    public class TrimmerLayeredTypes<T> : LayeredTypes<T>
        where T : SerializedType
    {
        public bool ExtendSillHeaderIfAvailable = true;

        public bool ExtendSillAndHeaderIfAvailable = false;

        public bool InsertSupportStudIfExtended = false;

        public bool InsertAdditionalStudIfExtended = false;

        public bool EnableUnsymetricLeftRightTrimmers = false;
      

        public TrimmerLayeredTypes()
            : base()
        {
        }

       
    }



}
