using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort.SortMarkers;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort
{
    /// <summary>
    /// The frames, their members, parts and the connection details that a numbering setup numbers,
    /// collected once for all its steps: here those of the whole project.
    /// </summary>
    public class NumberingSetupFramesCache
    {
        public List<WallAndFrames> AllFramesByHost { get; protected set; }

        public List<TotalFrame> AllFramesInProject { get; protected set; }

        public List<Element> AllFrameElementsInProject { get; protected set; }

        public List<Tuple<FramingHost, List<FamilyInstance>>> AllFramesElementsByHost { get; protected set; }

        public List<Tuple<FramingHost, List<Part>>> AllFramesPartsByHost { get; protected set; }

        public List<Element> AllProjectDetails { get; protected set; }

        public NumberingSetupFramesCache(Document doc)
        {
            AllFramesByHost = AllProjectFrames.GetAllProjectFramesGroupedByHost(doc, out List<TotalFrame> frames, out _);
            Fill(doc, frames);
        }

        protected NumberingSetupFramesCache()
        {
        }

        protected void Fill(Document doc, List<TotalFrame> frames)
        {
            AllFramesInProject = frames;
            AllFrameElementsInProject = AllProjectFrames.GetAllElemets(frames, doc, out var elementsByHost).Cast<Element>().ToList();
            AllFramesElementsByHost = elementsByHost;
            AllFramesPartsByHost = AllProjectFrames.GetFramePartsByHost(frames.Select(x => x.CommonWallFrameInfo.GetFrameHost(doc)).ToList(), doc);
            AllProjectDetails = new ProjectDetailsCollector().GetAllProjectDetails(doc).ToList();
        }
    }

    /// <summary>
    /// The same, limited to the frames of one framed host (the connection details stay those of
    /// the project, as their marks are shared).
    /// </summary>
    public class NumberingSetupSingleFrame : NumberingSetupFramesCache
    {
        public NumberingSetupSingleFrame(WallFramingManager frameManager)
        {
            var hostAndFrames = WallAndFrames.Get(frameManager);
            AllFramesByHost = new List<WallAndFrames> { hostAndFrames };
            Fill(frameManager.FrameHost.Document, hostAndFrames.Frames);
        }
    }
}
