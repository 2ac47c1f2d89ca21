/*
 * Gets a named configuration folder from the product's configuration store; Single throws unless
 * exactly one store exists.
 */
using System.Linq;
using Sp.Agent.Storage.Internal;

namespace Sp.Agent
{
    internal static class ConfigurationFolderExtensions
    {
        public static string GetConfigurationFolder(this IProductContext that, string configurationName) => that.Stores.Configuration().All().Single().GetFolder(configurationName);
    }
}
