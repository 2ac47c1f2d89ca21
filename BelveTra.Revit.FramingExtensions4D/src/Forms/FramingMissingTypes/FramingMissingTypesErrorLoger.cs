/*
 * Collects problems with framing types into one shared static list, and wraps each problem in a
 * log item that a repair report can bind to. Each Log overload builds an
 * AssemblyErrorLogItemFraming from a framing identifier, a message and one kind of type
 * description, then appends it to LogItems. The item's properties choose the first non-null of
 * TypeInfo, TypeInfo2 and TypeInfo3, in that order. The TypeUID, Name and Missing* getters prefer
 * that description's OriginallyNotFoundInProject record, so they report the type that was missing.
 * NewTypeUID, TypeFamilyName and TypeName report the current values instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BelveTra.Common.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using Ac.Mui;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes;
using System.ComponentModel;
using Ac.Products;
using BelveTra.Common;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes
{
    public static partial class FramingMissingTypesErrorLoger
    {
        /// <summary>
        /// Static and shared by every caller. Each successful Log call appends one item, and
        /// FramingMissingTypesLogerVm's field initializer refers to this same list.
        /// </summary>
        public static List<AssemblyErrorLogItemFraming> LogItems = new List<AssemblyErrorLogItemFraming>();

        private static void PrepareForReport()
        {
            try
            {
            }
            catch { }
        }

        /// <summary>
        /// Records a problem found with a CommonTypeInfoBase type. On the new item, TypeInfo2 stays
        /// null and ConfigurationPath stays "".
        /// </summary>
        public static void Log(CommonTypeInfoBase typeOfLogItem, string framingUid, string subMessage)
        {
            // Any exception while building or adding the item is caught and dropped, so a failed
            // log never interrupts the caller.
            try
            {
                var item = new AssemblyErrorLogItemFraming();
                item.Message = subMessage;
                item.TypeInfo = typeOfLogItem;
                item.FramingUid = framingUid;
                LogItems.Add(item);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Does the same for a SerializedType, which is stored in TypeInfo2. It also records
        /// configurationPath, which defaults to "" when the caller leaves it out.
        /// </summary>
        public static void Log(SerializedType typeOfLogItem, string framingUid, string subMessage, string configurationPath = "")
        {
            try
            {
                var item = new AssemblyErrorLogItemFraming();
                item.Message = subMessage;
                item.TypeInfo2 = typeOfLogItem;
                item.FramingUid = framingUid;
                item.ConfigurationPath = configurationPath;
                LogItems.Add(item);
            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// Wraps one of three kinds of type description. The getters below read only the first non-null
    /// one, in the order TypeInfo, TypeInfo2, TypeInfo3, while the setters write to every non-null
    /// one.
    /// </summary>
    public class AssemblyErrorLogItemFraming : ITypeUIDAndUpdate
    {
        public string FramingUid { get; set; } = "";
        public string ConfigurationPath { get; set; } = "";
        public string Message { get; set; } = "";

        public string LocationOnForm { get; set; } = "";

        public CommonTypeInfoBase TypeInfo { get; set; }
        public SerializedType TypeInfo2 { get; set; }
        public OriginalTypeInfoNotFoundInCurrentProject TypeInfo3 { get; set; }

        /// <summary>
        /// Returns the identifier of the missing type. If the chosen description carries an
        /// OriginallyNotFoundInProject record, that record's UID wins over the description's own
        /// TypeUID. Returns an empty string when no description is set.
        /// </summary>
        public string TypeUID
        {
            get
            {
                if (TypeInfo != null)
                {
                    if (TypeInfo.OriginallyNotFoundInProject != null)
                    {
                        return TypeInfo.OriginallyNotFoundInProject.TypeUID;
                    }
                    return TypeInfo.TypeUID;
                }
                else if (TypeInfo2 != null)
                {
                    if (TypeInfo2.OriginallyNotFoundInProject != null)
                    {
                        return TypeInfo2.OriginallyNotFoundInProject.TypeUID;
                    }
                    return TypeInfo2.TypeUID;
                }
                else if (TypeInfo3 != null)
                {
                    return TypeInfo3.TypeUID;
                }
                return string.Empty;
            }
            // Writes only each description's own TypeUID and leaves OriginallyNotFoundInProject
            // untouched. When that record exists, this getter keeps returning the record's UID
            // after a set, and only NewTypeUID shows the new value.
            set
            {
                if (TypeInfo != null)
                {
                    TypeInfo.TypeUID = value;
                }
                if (TypeInfo2 != null)
                {
                    TypeInfo2.TypeUID = value;
                }
                if (TypeInfo3 != null)
                {
                    TypeInfo3.TypeUID = value;
                }
            }
        }


        /// <summary>
        /// Reads each description's own TypeUID and ignores OriginallyNotFoundInProject. It
        /// therefore returns the value most recently written through either setter.
        /// </summary>
        public string NewTypeUID
        {
            get
            {
                if (TypeInfo != null)
                {
                    return TypeInfo.TypeUID;
                }
                else if (TypeInfo2 != null)
                {
                    return TypeInfo2.TypeUID;
                }
                else if (TypeInfo3 != null)
                {
                    return TypeInfo3.TypeUID;
                }
                return string.Empty;
            }
            set
            {
                if (TypeInfo != null)
                {
                    TypeInfo.TypeUID = value;
                }
                if (TypeInfo2 != null)
                {
                    TypeInfo2.TypeUID = value;
                }
                if (TypeInfo3 != null)
                {
                    TypeInfo3.TypeUID = value;
                }
            }
        }

        /// <summary>
        /// Refreshes TypeInfo and TypeInfo2 against the given document. TypeInfo3 is not refreshed
        /// here.
        /// </summary>
        public void Update(Document doc)
        {
            TypeInfo?.UpdateTypeInfo(doc);
            TypeInfo2?.UpdateTypeInfo(doc, false);
        }

        /// <summary>
        /// Builds the display text as "family: type", taken from the original missing record when
        /// there is one. For example, family "Stud" and type "2x4" give "Stud: 2x4".
        /// </summary>
        public string Name
        {
            get
            {
                if (TypeInfo != null)
                {
                    if (TypeInfo.OriginallyNotFoundInProject != null)
                    {
                        return TypeInfo.OriginallyNotFoundInProject.TypeFamilyName + ": " + TypeInfo.OriginallyNotFoundInProject.TypeName;
                    }
                    return TypeInfo.TypeFamilyName + ": " + TypeInfo.TypeName;
                }
                else if (TypeInfo2 != null)
                {
                    if (TypeInfo2.OriginallyNotFoundInProject != null)
                    {
                        return TypeInfo2.OriginallyNotFoundInProject.TypeFamilyName + ": " + TypeInfo2.OriginallyNotFoundInProject.TypeName;
                    }
                    return TypeInfo2.TypeFamilyName + ": " + TypeInfo2.TypeName;
                }
                else if (TypeInfo3 != null)
                {
                    return TypeInfo3.TypeFamilyName + ": " + TypeInfo3.TypeName;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gives the family part of Name, using the same preference for the original missing
        /// record. MissingTypeName below does the same for the type part.
        /// </summary>
        public string MissingTypeFamilyName
        {
            get
            {
                if (TypeInfo != null)
                {
                    if (TypeInfo.OriginallyNotFoundInProject != null)
                    {
                        return TypeInfo.OriginallyNotFoundInProject.TypeFamilyName;
                    }
                    return TypeInfo.TypeFamilyName;
                }
                else if (TypeInfo2 != null)
                {
                    if (TypeInfo2.OriginallyNotFoundInProject != null)
                    {
                        return TypeInfo2.OriginallyNotFoundInProject.TypeFamilyName;
                    }
                    return TypeInfo2.TypeFamilyName;
                }
                else if (TypeInfo3 != null)
                {
                    return TypeInfo3.TypeFamilyName;
                }
                return string.Empty;
            }
        }

        public string MissingTypeName
        {
            get
            {
                if (TypeInfo != null)
                {
                    if (TypeInfo.OriginallyNotFoundInProject != null)
                    {
                        return TypeInfo.OriginallyNotFoundInProject.TypeName;
                    }
                    return TypeInfo.TypeName;
                }
                else if (TypeInfo2 != null)
                {
                    if (TypeInfo2.OriginallyNotFoundInProject != null)
                    {
                        return TypeInfo2.OriginallyNotFoundInProject.TypeName;
                    }
                    return TypeInfo2.TypeName;
                }
                else if (TypeInfo3 != null)
                {
                    return TypeInfo3.TypeName;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the current description and never its original record, like NewTypeUID. Once
        /// OriginallyNotFoundInProject is set, this can differ from MissingTypeFamilyName; TypeName
        /// below behaves the same way.
        /// </summary>
        public string TypeFamilyName
        {
            get
            {
                if (TypeInfo != null)
                {
                    return TypeInfo.TypeFamilyName;
                }
                else if (TypeInfo2 != null)
                {
                    return TypeInfo2.TypeFamilyName;
                }
                else if (TypeInfo3 != null)
                {
                    return TypeInfo3.TypeFamilyName;
                }
                return string.Empty;
            }
        }

        public string TypeName
        {
            get
            {
                if (TypeInfo != null)
                {
                    return TypeInfo.TypeName;
                }
                else if (TypeInfo2 != null)
                {
                    return TypeInfo2.TypeName;
                }
                else if (TypeInfo3 != null)
                {
                    return TypeInfo3.TypeName;
                }
                return string.Empty;
            }
        }
    }
}
