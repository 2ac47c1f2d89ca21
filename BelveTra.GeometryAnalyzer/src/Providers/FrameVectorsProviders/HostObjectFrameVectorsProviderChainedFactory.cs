/*
 * Assembles one frame-vector provider as a chain of ChainValueProvider links. Each link pairs a
 * type test with a dedicated provider and holds the next link, in the order roof, floor, ceiling,
 * wall, and the general host-object provider closes the chain. Each Construct call builds a new
 * chain with new provider instances.
 */
namespace BelveTra.GeometryAnalyzer.Providers.FrameVectorsProviders
{
    using Autodesk.Revit.DB;
    using BelveTra.Repository.Data.Factory.Interfaces;
    using BelveTra.Common.ChainedRules;
    using BelveTra.Common.ChainedRules.Implementations;
    using BelveTra.Common.ValueProviders.Interfaces;
    using BelveTra.GeometryAnalyzer.ValueObjects;

    public class HostObjectFrameVectorsProviderChainedFactory : IFactory<IValueProvider<Element, FrameVectorBase>>
    {
        public IValueProvider<Element, FrameVectorBase> Construct()
        {
            // Of the providers wired here, only the ceiling one derives its vectors from a face.
            // The roof, floor, wall and general ones all pass the host object to the
            // FrameVectorBase constructor.
            return
                new ChainValueProvider<Element, FrameVectorBase>()
                {
                    Predicate = item => item is RoofBase,
                    ValueProvider = new RoofFrameVectorsProvider(),
                    NextValueProvider =
                    new ChainValueProvider<Element, FrameVectorBase>()
                    {
                        Predicate = item => item is Floor,
                        ValueProvider = new FloorFrameVectorsProvider(),
                        NextValueProvider =
                        new ChainValueProvider<Element, FrameVectorBase>()
                        {
                            Predicate = item => item is Ceiling,
                            ValueProvider = new CeilingFrameVectorsProvider(),
                            NextValueProvider =
                            new ChainValueProvider<Element, FrameVectorBase>()
                            {
                                Predicate = item => item is Wall,
                                ValueProvider = new WallFrameVectorsProvider(),
                                NextValueProvider = new GeneralHostObjectFrameVectorsProvider()
                            }
                        }
                    }
                };
        }
    }
}
