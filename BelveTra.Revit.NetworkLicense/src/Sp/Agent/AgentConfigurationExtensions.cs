/*
 * Chains the agent configuration phases in a fixed order: storage, then distributors, then
 * embedded licenses. Each extension only invokes the supplied delegate on the current phase, so
 * the phase interfaces make callers go through every step before reaching the completed phase.
 */
using System;
using Sp.Agent.Configuration;

namespace Sp.Agent
{
    internal static class AgentConfigurationExtensions
    {
        /// <summary>
        /// The delegate's returned phase is passed on unchanged.
        /// </summary>
        public static IAgentDistributorsConfigurationPhase WithStorageConfiguration(this IAgentCommenceConfigurationPhase that, Func<IAgentCommenceConfigurationPhase, IAgentDistributorsConfigurationPhase> configureStorage) => configureStorage(that);
        public static IAgentEmbeddedLicensesConfigurationPhase WithDistributorConfiguration(this IAgentDistributorsConfigurationPhase that, Func<IAgentDistributorsConfigurationPhase, IAgentEmbeddedLicensesConfigurationPhase> configureDistributor) => configureDistributor(that);
        public static IAgentCompletedConfigurationPhase WithEmbeddedLicensesConfiguration(this IAgentEmbeddedLicensesConfigurationPhase that, Func<IAgentEmbeddedLicensesConfigurationPhase, IAgentCompletedConfigurationPhase> configureEmbeddedLicenses) => configureEmbeddedLicenses(that);
    }
}
