/*
 * Keeps a list of detail configurations and makes sure it holds at least six entries. Each new
 * entry gets a type info built from the stud details passed in. A missing list is created with six
 * fresh entries, a shorter list is topped up, and a list of six or more is left as it is. Any
 * exception during this is swallowed, which leaves whatever was built so far.
 */
using System;
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails
{
    public class AdditionalDetails 
    {
        /// <summary>
        /// Stays null until InitAdditionalTabs runs or a value is assigned, so readers must allow
        /// for null.
        /// </summary>
        public List<DetailOnVerticalConfig> AdditionalTabs { get; set; } = null;

        public AdditionalDetails()
        {
        }

        public void InitAdditionalTabs(VerticalHolesInfo detailsOnStud)
        {
            try
            {
                if (this.AdditionalTabs == null)
                {
                    this.AdditionalTabs = new List<DetailOnVerticalConfig>(6)
                    {
                        new DetailOnVerticalConfig(){TypeInfo = new CommonTypeInfoBase(detailsOnStud)},
                        new DetailOnVerticalConfig(){TypeInfo = new CommonTypeInfoBase(detailsOnStud)},
                        new DetailOnVerticalConfig(){TypeInfo = new CommonTypeInfoBase(detailsOnStud)},
                        new DetailOnVerticalConfig(){TypeInfo = new CommonTypeInfoBase(detailsOnStud)},
                        new DetailOnVerticalConfig(){TypeInfo = new CommonTypeInfoBase(detailsOnStud)},
                        new DetailOnVerticalConfig(){TypeInfo = new CommonTypeInfoBase(detailsOnStud)}
                    };
                }
                else if (this.AdditionalTabs.Count < 6)
                {
                    // Example: a list of four entries gets two appended, ending with six; the
                    // existing entries are not touched.
                    while (this.AdditionalTabs.Count < 6)
                    {
                        this.AdditionalTabs.Add(new DetailOnVerticalConfig() { TypeInfo = new CommonTypeInfoBase(detailsOnStud) });
                    }
                }
            }
            catch
            {
            }
        }
    }
}
