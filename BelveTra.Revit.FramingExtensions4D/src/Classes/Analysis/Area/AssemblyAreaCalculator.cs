/*
 * Computes an area for an assembly by finding a framing host and frame stored in its multi-host
 * assembly info. The area is then delegated to a calculator built by an injected factory, so the
 * chosen factory decides which kind of area is measured.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area;

public class AssemblyAreaCalculator : IAssemblyAreaCalculator
{
    private readonly Func<Framing.FramingServices.FramingHost, DataClasses.TotalFrame, ICalculator>
        _areaCalculatorFactory;

    public AssemblyAreaCalculator(Func<Framing.FramingServices.FramingHost, DataClasses.TotalFrame, ICalculator>
        areaCalculatorFactory)
    {
        _areaCalculatorFactory = areaCalculatorFactory;
    }


    /// <summary>
    /// Returns 0 for a null assembly, for an assembly without a usable frame, or when anything
    /// throws.
    /// </summary>
    public double Calculate(AssemblyInstance assembly)
    {
        double res = 0;
        try
        {
            if (assembly != null)
            {
                var calculator = GetAreaCalculator(assembly);
                if (calculator != null)
                {
                    res = calculator.Calculate();
                }
            }
        }
        catch
        {
            // ignored
        }

        return res;
    }

    /// <summary>
    /// Accepts every element.
    /// </summary>
    public bool IsValidElementForCalculation(Element element)
    {
        return true;
    }

    private ICalculator? GetAreaCalculator(AssemblyInstance assembly)
    {
        GetFrameFomAssembly(assembly, out var frame, out var frameHost);


        if (frame != null ) return _areaCalculatorFactory(frameHost, frame);

        return null;
    }

    /// <summary>
    /// A main-configuration frame is preferred. Pairs are scanned in order and the first one
    /// containing such a frame wins. Otherwise the first frame of the first pair that has any
    /// frames is used. With no pairs, both outputs stay null, and the factory is then never called.
    /// </summary>
    private static void GetFrameFomAssembly(AssemblyInstance assembly, out DataClasses.TotalFrame? frame,
        out Framing.FramingServices.FramingHost frameHost)
    {
        frame = null;
        frameHost = null;
        var assemblyInfo =
            Assembly.CreateUpdate.MultiHostAssembly.Persistance.MultiHostAssemblyInstanceInfo.GetFromAssembly(assembly,
                Assembly.FrameAssemblyType.Frame);

        if (assemblyInfo.FrameHostAndFrames?.Any() == true)
        {
            foreach (var pair in assemblyInfo.FrameHostAndFrames)
            {
                frame = pair.Frames.Find(x =>
                    DataClasses.DefaultConfig.Config.ConfigurationTypeUtils.IsMainFrame(x.GetConfigurationType()));
                if (frame != null)
                {
                    frameHost = pair.FrameHost;
                    break;
                }
            }

            if (frame == null)
            {
                var pair = assemblyInfo.FrameHostAndFrames.FirstOrDefault(x => x.Frames.Any());
                if (pair != null)
                {
                    frame = pair.Frames.FirstOrDefault();
                    frameHost = pair.FrameHost;
                }
            }
        }
    }
}
