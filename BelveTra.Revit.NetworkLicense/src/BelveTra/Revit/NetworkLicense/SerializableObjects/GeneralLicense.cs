using System;
using System.Collections.Generic;
using Ac.Products;

namespace BelveTra.Revit.NetworkLicense.SerializableObjects
{
    /// <summary>
    /// The shared licence file (License.lic): the packages it is for, how long it is valid, and
    /// one entry per seat.
    /// </summary>
    public class GeneralLicense
    {
        public DateTime DATECREATED;
        public DateTime LASTRUNDATE;
        public DateTime DayValidUntil;
        public List<Package> Packages = new List<Package>();
        public List<UserLicence> UserLicenses = new List<UserLicence>();
    }
}
