// Stand-in for the licensing agent SDK (Sp.Agent): the agent's context and the context of one
// product in it, with the product's stores. It holds no licence.
using Sp.Agent.Storage.Internal;

namespace Sp.Agent
{
    public interface IAgentContext
    {
        IProductContext ProductContextFor(string productName, string productVersion);
    }

    public interface IProductContext
    {
        ProductStores Stores { get; }
    }
}
