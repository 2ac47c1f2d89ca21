/*
 * Creates the product context for product "TOOLS 4 BIM", version "2022", from an agent context.
 */
using Sp.Agent.Configuration;

namespace Sp.Agent
{
    internal static class SpAgentTools4Bim_2015Extensions
    {
        public static IProductContext CreateTools4Bim_2015ProductContext(this IAgentContext that) => that.ProductContextFor("TOOLS 4 BIM", "2022");
    }
}
