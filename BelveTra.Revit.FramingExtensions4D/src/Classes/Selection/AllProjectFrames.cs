/*
 * Gathers framing data across a Revit document. A collector filtered to the categories of the
 * valid frame host types yields host elements, and each host object is asked for its total frames.
 * Those frames are then flattened into beam family instances, optionally paired with their framing
 * host. Most loops read the shared progress bar and, when the user has cancelled, return what has
 * been gathered so far. Exceptions are swallowed at several levels, so callers get partial or
 * empty lists rather than errors. GetCollector feeds every host-based method except the
 * single-category one, so changing its filter changes all of them.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;

using Autodesk.Revit.DB;

#endregion

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
	public static partial class AllProjectFrames
	{
		#region GetAllFrameElements

		#region GetAllFrameElements overloads

		/// <summary>
		/// Gets all frame elements in project.
		/// </summary>
		/// <param name="doc">The document.</param>
		/// <returns></returns>
		public static List<FamilyInstance> GetAllFrameElements(Document doc)
		{
			// Any exception while collecting frames or flattening them yields an empty list,
			// discarding anything gathered before the failure.
			try
			{
				List<TotalFrame> allFrames = GetAllProjectFrames(doc);
				// The per-host pairing is discarded here; only the flat list of beams is returned.
				return GetAllElemets(allFrames, doc, out _);
			}
			catch
			{
				return new List<FamilyInstance>();
			}
		}

		#endregion

		#region GetAllElemets

		/// <summary>
		/// Gets all elemets.
		/// </summary>
		/// <param name="allProjectFrames">All project frames.</param>
		/// <param name="doc">The document.</param>
		/// <param name="allFramesElementsByHost">The all frames elements by host.</param>
		/// <returns></returns>
		public static List<FamilyInstance> GetAllElemets(
			List<TotalFrame> allProjectFrames,
			Document doc,
			out List<Tuple<FramingHost, List<FamilyInstance>>> allFramesElementsByHost)
		{
			List<FamilyInstance> allFrameElements = new List<FamilyInstance>();
			allFramesElementsByHost = new List<Tuple<FramingHost, List<FamilyInstance>>>();


			// Each frame has its own try block, so one failing frame is skipped and the loop
			// continues. A failed host lookup in the inner try still leaves that frame's beams in
			// the flat list.
			foreach (TotalFrame frame in allProjectFrames)
			{
				try
				{
					// Cancellation is honoured only while the progress bar is shown. The out list
					// keeps the pairs added before the return.
					if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
					{
						return allFrameElements;
					}

					// A null frame yields null and is skipped without error.
					List<FamilyInstance> frameElements = frame?.GetAllFrameBeams(doc, true, false);
					if (frameElements != null)
					{
						allFrameElements.AddRange(frameElements);

						try
						{
							FramingHost host = frame.CommonWallFrameInfo.GetFrameHost(doc);
							if (host != null)
							{
								// The tuple holds the same list object that GetAllFrameBeams
								// returned. Each frame gets its own tuple, so a host with two
								// frames appears twice and is not merged.
								allFramesElementsByHost.Add(new Tuple<FramingHost, List<FamilyInstance>>(host, frameElements));
							}
						}
						catch { }
					}
				}
				catch { }

			}

			return allFrameElements;
		}

		/// <summary>
		/// Gets all elemets.
		/// </summary>
		/// <param name="allProjectFrames">All project frames.</param>
		/// <param name="doc">The document.</param>
		/// <param name="allFramesElementsByHost">The all frames elements by host.</param>
		/// <param name="allFramesByHost">All frames by host.</param>
		/// <returns></returns>
		public static List<FamilyInstance> GetAllElemets(
			List<TotalFrame> allProjectFrames,
			Document doc,
			out List<Tuple<FramingHost, List<FamilyInstance>>> allFramesElementsByHost,
			out List<Tuple<FramingHost, List<TotalFrame>>> allFramesByHost)
		{
			List<FamilyInstance> allFrameElements = new List<FamilyInstance>();
			allFramesElementsByHost = new List<Tuple<FramingHost, List<FamilyInstance>>>();
			allFramesByHost = new List<Tuple<FramingHost, List<TotalFrame>>>();

			foreach (TotalFrame frame in allProjectFrames)
			{
				try
				{
					if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
					{
						return allFrameElements;
					}

					List<FamilyInstance> frameElements = frame?.GetAllFrameBeams(doc, true, false);
					if (frameElements != null)
					{
						allFrameElements.AddRange(frameElements);

						try
						{
							FramingHost host = frame.CommonWallFrameInfo.GetFrameHost(doc);
							if (host != null)
							{
								allFramesElementsByHost.Add(new Tuple<FramingHost, List<FamilyInstance>>(host, frameElements));
								// Each tuple wraps a one-item list, so frames are not grouped by
								// host here; the same host can recur across entries.
								allFramesByHost.Add(new Tuple<FramingHost, List<TotalFrame>>(host, new List<TotalFrame> { frame }));
							}
						}
						catch { }
					}
				}
				catch { }

			}

			return allFrameElements;
		}

		#endregion

		/// <summary>
		/// Gets all project frames.
		/// </summary>
		/// <param name="doc">The document.</param>
		/// <returns></returns>
		public static List<TotalFrame> GetAllProjectFrames(Document doc)
		{
			List<TotalFrame> allFrames = new List<TotalFrame>();
			try
			{
				IEnumerable<Element> hosts = GetCollector(doc);

				foreach (Element e in hosts)
				{
					if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
					{
						return allFrames;
					}

					// Elements that are not HostObject are skipped.
					if (e is HostObject)
					{
						// This uses GetAllTotalFramesFromElement, whereas the grouped variant uses
						// GetTotalFramesFromElement plus the frames found through parts.
						List<TotalFrame> totBeams = (e as HostObject).GetAllTotalFramesFromElement();
						if (totBeams != null && (totBeams.Count > 0))
						{
							allFrames.AddRange(totBeams);
						}
					}
				}
			}
			catch { }
			return allFrames;
		}

		private static FilteredElementCollector GetCollector(Document doc)
		{
			// The category set is derived from the valid frame host types, and element types are
			// excluded, so only placed instances are returned.
			ElementMulticategoryFilter CategoryFilter = new ElementMulticategoryFilter(
														HostObjectUtilities.GetBuiltInCategoriesFromHostObjectType(
															ValidFrameHostTypes.GetValidFrameHostTypes()));
			FilteredElementCollector collector = new FilteredElementCollector(doc);
			return collector.WherePasses(CategoryFilter).WhereElementIsNotElementType();
		}

		/// <summary>
		/// Gets the all project frame host even not framed singular category.
		/// </summary>
		/// <param name="doc">The document.</param>
		/// <returns></returns>
		public static IEnumerable<Element> GetAllProjectFrameHostEvenNotFramedSingularCategory(Document doc)
		{
			// Unlike GetCollector, this filters to the single category from GLOBAL_STATE and keeps
			// only HostObject instances. The sequence is evaluated lazily when enumerated.
			return new FilteredElementCollector(doc).OfCategory(GLOBAL_STATE.GetBuiltinCategoryOfTool()).WhereElementIsNotElementType().OfType<HostObject>();
		}

		/// <summary>
		/// Gets all hosts
		/// </summary>
		/// <param name="doc">The document.</param>
		/// <returns></returns>
		public static List<WallAndFrames> GetAllProjectFramesGroupedByHost(Document doc)
		{
			return GetAllProjectFramesGroupedByHost(doc, out _, out _);
		}

		/// <summary>
		/// Gets all project frames grouped by host.
		/// </summary>
		/// <param name="doc">The document.</param>
		/// <param name="allProjectFrames">All project frames.</param>
		/// <param name="allFrameHostsEvenNotFramed">All frame hosts even not framed.</param>
		/// <returns></returns>
		public static List<WallAndFrames> GetAllProjectFramesGroupedByHost(
			Document doc,
			out List<TotalFrame> allProjectFrames,
			out List<Element> allFrameHostsEvenNotFramed)
		{
			List<WallAndFrames> allFrames = new List<WallAndFrames>();
			allProjectFrames = new List<TotalFrame>();
			allFrameHostsEvenNotFramed = new List<Element>();
			try
			{
				// The collector is materialized before the loop so that iteration works on a fixed
				// list.
				var hosts = GetCollector(doc).ToList();

				foreach (Element e in hosts)
				{
					if (e is HostObject)
					{
						// Every host object is recorded here before its frames are checked, which
						// is why hosts without frames also appear in this out list.
						allFrameHostsEvenNotFramed.Add(e);
						List<TotalFrame> totFrames = (e as HostObject).GetTotalFramesFromElement();
						if (totFrames != null && (totFrames.Count > 0))
						{
							allProjectFrames.AddRange(totFrames);
							WallAndFrames wa = new WallAndFrames(e as HostObject);
							totFrames.ForEach(x => wa.AddFrame(x));
							allFrames.Add(wa);
						}

						// Groups found through parts are added whether or not direct frames
						// existed, so one host can contribute several WallAndFrames entries.
						List<WallAndFrames> wallAndFrames = (e as HostObject).GetHostAndFramesFromParts();
						allFrames.AddRange(wallAndFrames);
						allProjectFrames.AddRange(wallAndFrames.SelectMany(x => x.Frames));
					}

					// Unlike the other loops, this does not check IsShown. The check runs after
					// the element is processed, so the current host is already included when the
					// method returns.
					if (Ac.ProgressBar.Progress.WasTerminatedByUser)
					{
						return allFrames;
					}
				}
			}
			catch { }
			return allFrames;
		}

		#endregion

		/// <summary>
		/// Gets all hosts in project even not framed.
		/// </summary>
		/// <param name="doc">The document.</param>
		/// <returns></returns>
		public static List<Element> GetAllHostsInProjectEvenNotFramed(Document doc)
		{
			return GetCollector(doc).ToList();
		}

		/// <summary>
		/// Gets all hosts in project even not framed.
		/// </summary>
		/// <param name="doc">The document.</param>
		/// <returns></returns>
		public static List<FramingHost> GetAllFrameHostsInProjectEvenNotFramed(Document doc)
		{
			// Each host element is wrapped in a new FramingHost, one per element, in collector
			// order.
			return GetAllHostsInProjectEvenNotFramed(doc).Select(x => new FramingHost(x)).ToList();
		}
	}
}
