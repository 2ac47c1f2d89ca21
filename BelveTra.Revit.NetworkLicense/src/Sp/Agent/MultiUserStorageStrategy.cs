/*
 * Supplies the machine-wide application data path and prepares a directory so the built-in Users
 * group can access it, letting license storage be shared across user accounts.
 */
using Sp.Agent.Configuration;
using System;
using System.IO;
using System.Security.Principal;

namespace Sp.Agent
{
    internal static class MultiUserStorageStrategy
    {
        /// <summary>
        /// DoNotVerify returns the path without checking that it exists.
        /// </summary>
        public static string ProgramDataFolderPath => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify);

        public static void InitializeDirectory(DirectoryInfo directoryInfo)
        {
            var usersLocalGroupSid = UsersLocalGroupSid;

            LocalStoreInitialization.EnsureExistsAndConfigureAccessFor(usersLocalGroupSid, directoryInfo);
        }

        // ReSharper disable once ArgumentsStyleLiteral
        private static SecurityIdentifier UsersLocalGroupSid => new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
    }
}
