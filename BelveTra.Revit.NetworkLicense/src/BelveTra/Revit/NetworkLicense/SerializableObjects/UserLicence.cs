using System;
using System.Linq;
using System.Net.NetworkInformation;
using BelveTra.Revit.NetworkLicense.Classes.Util;

namespace BelveTra.Revit.NetworkLicense.SerializableObjects
{
    /// <summary>
    /// One seat: an entry of the shared licence file, and the local copy (UserLicense.lic) that
    /// holds the path of the shared file and the seat this machine took.
    /// </summary>
    public class UserLicence
    {
        public Guid GUID;
        public bool Taken;
        public string PCMAC = string.Empty;
        public string PCNAME = string.Empty;
        public string USERNAME = string.Empty;
        public string LicensePath;
        public DateTime DATETAKEN;
        public DateTime LASTRUNDATE;
        public DateTime DayValidUntil;

        /// <summary>
        /// A local copy for this machine and user, holding no seat and no path yet.
        /// </summary>
        public static UserLicence CreateDefaultUserLicense()
        {
            return new UserLicence
            {
                PCNAME = Environment.MachineName,
                PCMAC = NewtorkUtilities.GetAllLocalMACs(OperationalStatus.Up).Concat(NewtorkUtilities.GetAllLocalMACs(OperationalStatus.Down)).FirstOrDefault() ?? string.Empty,
                USERNAME = Environment.UserName,
                DATETAKEN = DateTime.Now,
                LASTRUNDATE = DateTime.Now,
            };
        }
    }
}
