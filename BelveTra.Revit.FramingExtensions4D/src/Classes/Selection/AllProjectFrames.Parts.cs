using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
	// Piece of AllProjectFrames (moved unchanged): the queries that also gather the hosts' parts,
	// through the sheathing subsystem (SheathingManager).
	public static partial class AllProjectFrames
	{
		/// <summary>
		/// Gets the all frame elements by host and parts by host.
		/// </summary>
		/// <param name="doc">The document.</param>
		/// <param name="allFramesElementsByHost">The all frames elements by host.</param>
		/// <param name="allFramesPartsByHost">The all frames parts by host.</param>
		/// <returns></returns>
		public static List<FamilyInstance> GetAllFrameElements(
			Document doc,
			out List<Tuple<FramingHost,
			List<FamilyInstance>>>
				allFramesElementsByHost,
			out List<Tuple<FramingHost,
			List<Part>>>
				allFramesPartsByHost)
		{
			// Both outputs are set before anything can throw or return early, so callers always
			// get non-null lists, even on failure or cancel.
			allFramesElementsByHost = new List<Tuple<FramingHost, List<FamilyInstance>>>();
			allFramesPartsByHost = new List<Tuple<FramingHost, List<Part>>>();

			List<FamilyInstance> allFrameElements = new List<FamilyInstance>();

			try
			{
				List<TotalFrame> allFrames = GetAllProjectFrames(doc);
				// The user can cancel while frames are being collected. The partial frame list is
				// then dropped and an empty element list is returned, with both outputs left
				// empty.
				if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
				{
					return allFrameElements;
				}

				allFrameElements = GetAllElemets(allFrames, doc, out allFramesElementsByHost);
				// Cancelling here returns the elements gathered so far, and the parts output stays
				// empty.
				if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
				{
					return allFrameElements;
				}

				try
				{
					//i need to get all frame hosts, even if not fully framed, to get all parts
					List<FramingHost> allFrameHosts = (allFrames.Select(frame => frame.CommonWallFrameInfo.GetFrameHost(doc))).ToList();
					// Parts are gathered for every host that has a frame, including hosts the
					// element pass skipped, so the parts list can hold hosts missing from the
					// element list. A failure here leaves the parts output as the empty list made
					// at the start, while the frame elements are still returned.
					allFramesPartsByHost = GetFramePartsByHost(allFrameHosts, doc);
				}
				catch
				{ }
			}
			catch { }

			return allFrameElements;
		}

		/// <summary>
		/// Gets the frame parts by host.
		/// </summary>
		/// <param name="allFrameHosts">All frame hosts.</param>
		/// <param name="doc">The document.</param>
		/// <returns></returns>
		public static List<Tuple<FramingHost, List<Part>>> GetFramePartsByHost(IEnumerable<FramingHost> allFrameHosts, Document doc)
		{
			List<Tuple<FramingHost, List<Part>>> allFrameHostParts = new List<Tuple<FramingHost, List<Part>>>();
			if (allFrameHosts != null && allFrameHosts.Any())
			{
				if (doc != null)
				{
					SheathingManager reviewer = new SheathingManager(doc);
					foreach (FramingHost host in allFrameHosts)
					{
						if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
						{
							return allFrameHostParts;
						}

						if (host != null)
						{
							try
							{
								// The manager is reused for all hosts. The three layer lists are
								// read right after this call for the current host, so the
								// calculation has to come first.
								reviewer.CalculateExternalInternalParts(host.ParentHost);
								List<Part> partsInHost = new List<Part>();
								reviewer.ExternalSheathingLayersAndParts.ForEach(x => partsInHost.AddRange(x.Parts));
								reviewer.InternalSheathingLayersAndParts.ForEach(x => partsInHost.AddRange(x.Parts));
								reviewer.NonSheathingLayersAndParts.ForEach(x => partsInHost.AddRange(x.Parts));
								// A host is added only if its whole calculation succeeded. A host
								// that throws is left out, while a host with no parts is kept with
								// an empty list.
								allFrameHostParts.Add(new Tuple<FramingHost, List<Part>>(host, partsInHost));
							}
							catch { }
						}
					}
				}
			}
			return allFrameHostParts;
		}
	}
}
