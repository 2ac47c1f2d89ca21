/*
 * Turns the user's selected host elements into Revit assemblies, one per host. Each assembly holds
 * the host, the parts of its chosen layers, its hosted elements and its non-Opening openings.
 * After a run that is not cancelled, the created assemblies are grouped by type name. The first
 * assembly in each group is marked as main, renamed to the host's mark, given views and linked to
 * the rest of its group. The overload that takes a delegate only wraps each selected host in a
 * `WallAndFrames` with one frame and hands the list to the caller.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager.TypeChange;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using Ac.ProgressBar;
using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementExtentions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.FrameHost
{
	public class FrameHostAssemblyCreator
	{
		private readonly UIDocument _uiDoc;
		private readonly List<FrameHostAssemblie> _createdAssemblies = new List<FrameHostAssemblie>();

		/// <summary>
		/// Only called in case where user invokes the command
		/// </summary>
		/// <param name="uiDoc"></param>
		public FrameHostAssemblyCreator(UIDocument uiDoc)
		{
			_uiDoc = uiDoc;
		}

		public Result CreateFrameHostAssemblies()
		{
			List<Element> selected = GetSelected();
			if (selected.Any())
			{
				// `CreateAssemblies` returns true on cancel, which skips the final commit and
				// `FixNames`. The per-host commits made inside the loop have already run by then.
				if (CreateAssemblies(selected))
					return Result.Cancelled;

				GlobalTransaction.CommitTransactionWallPlus();

				FixNames();
				return Result.Succeeded;
			}

			return Result.Cancelled;
		}

		public Result CreateFrameHostAssemblies(System.Func<List<WallAndFrames>, Result> createAssembliesFunc)
		{
			List<Element> selected = GetSelected();
			if (selected.Any())
			{
				var wallAndFrames = selected.Select(x => new WallAndFrames(x as HostObject)).ToList();

				wallAndFrames.ForEach(x =>
				{
					// Each wrapped host gets exactly one `TotalFrame`, carrying the host's
					// `UniqueId` and frame vectors built from the same host.
					var frame = new DataClasses.TotalFrame()
					{
						CommonWallFrameInfo = new DataClasses.CommonFrameInfo()
						{
							WallUID = x.FrameHost.UniqueId,
							FrameV = new Classes.Profile.FrameVectors(x.FrameHost)
						}
					};
					x.AddFrame(frame);
				});

				return createAssembliesFunc(wallAndFrames);
			}
			else
				return Result.Cancelled;
		}

		private void FixNames()
		{
			if (_createdAssemblies.Any())
			{
				// Assemblies sharing a type name form one group. `GroupBy` keeps the order in
				// which keys first appear, so groups follow creation order.
				var grs = _createdAssemblies.GroupBy(x => x.Assembly.AssemblyTypeName);

				var wshm = XmlConfigurations.AssemblyViewConfigRepository.GetDefaultConfig(_uiDoc.Document);
				var defultViewConfig = wshm.AssemblyViewsConfig;

				foreach (var g in grs)
				{
					var mainAssemblie = GetMainAssemblie(g);
					if (mainAssemblie != null)
					{
						mainAssemblie.Assembly.SetParameterValue(GLOBAL_PARAMETERS.IS_ASSEMBLY_INSTANCE_MAIN_ASSEMBLY, true);

						foreach (var a in g)
						{
							if (a.Assembly.Id != mainAssemblie.Assembly.Id)
							{
								a.Assembly.SetParameterValue(GLOBAL_PARAMETERS.IS_ASSEMBLY_INSTANCE_MAIN_ASSEMBLY, false);
							}
						}

						// Renaming is skipped for a blank or whitespace mark. If assigning the
						// name throws, the error is swallowed and the type keeps its current name.
						var mark = mainAssemblie.FrameHost.DirectFrameHost.GetMark();
						if (!string.IsNullOrWhiteSpace(mark))
						{
							try
							{
								mainAssemblie.Assembly.AssemblyTypeName = mark;
							}
							catch { }
						}

						// Views are created for the main assembly only, using the document's
						// default assembly view configuration.
						var views = FrameAssemblyUtilities.CreateAllAssemblyViewsGetDetailSectionA(
							_uiDoc.Document,
							new List<ElementId>() { mainAssemblie.Assembly.Id },
							defultViewConfig);

						// The list passed here includes the main assembly itself as well as every
						// other member of its group.
						FrameAssemblyRelacer.SetAsseblyInfo(mainAssemblie.Assembly, g.Select(x => x.Assembly).ToList());
					}
				}
			}
		}

		/// <summary>
		/// The main assembly is the first one created in its group. Hosts are processed sorted by
		/// level and id, so the earliest host in that order wins.
		/// </summary>
		private FrameHostAssemblie GetMainAssemblie(IGrouping<string, FrameHostAssemblie> g)
		{
			return g.FirstOrDefault();
		}

		private bool CreateAssemblies(List<Element> selected)
		{
			bool cancelled = false;

			try
			{
				// Hosts that already belong to an assembly are dropped. This also shrinks the
				// caller's list, since `RemoveAll` mutates it.
				selected.RemoveAll(x => x.AssemblyInstanceId != ElementId.InvalidElementId);

				Progress.Show(Localization.GetString("messageCreatingAssembly"), true);
				Progress.ShowCancelButton();

				int createCount = 0;
				selected = selected.SortByLevelAndId();
				foreach (HostObject host in selected)
				{
					FramingHost frameHostInfo = new FramingHost(host);

					// The counter is incremented before formatting. For five hosts, the second
					// pass therefore shows 2 of 5.
					Progress.SetStatus(string.Format(Localization.GetString("messageCreatingMultipleAssembly"), ++createCount, selected.Count));

					List<CompoundStructureLayerInfo> layers = FrameAssemblyUtilities.GetLayersToAddToAssembly(frameHostInfo);
					List<Element> parts = AssemblyPartsByConfigUtilities.GetCreatePartsAndTheirHostedElementsBelongingToLayers(frameHostInfo, layers, frameHostInfo.Fv.BottomToTop);

					List<ElementId> memberIds = new List<ElementId>() { frameHostInfo.DirectFrameHost.Id };
					memberIds.AddRange(parts.Select(x => x.Id));
					memberIds.AddRange(HostUtils.GetHostedElements(frameHostInfo.DirectFrameHost, ElementInfoCS.GetHostElement, false).Select(x => x.Id));

					List<Element> openings = FrameOpeningUtils.GetFrameHostOpenings(frameHostInfo, false);
					// Openings of the `Autodesk.Revit.DB.Opening` type are left out of the
					// members; any other elements returned as openings are kept.
					openings.RemoveAll(x => x is Autodesk.Revit.DB.Opening);
					memberIds.AddRange(openings.Select(x => x.Id));

					// A cancel detected here stops before this host's assembly is created.
					if (Progress.IsShown && Progress.WasTerminatedByUser)
					{
						cancelled = true;
						break;
					}

					AssemblyInstance newAssembly = AssemblyInstance.Create(_uiDoc.Document, memberIds, frameHostInfo.DirectFrameHost.Category.Id);
					if (newAssembly != null)
					{
						_createdAssemblies.Add(new FrameHostAssemblie()
						{
							FrameHost = frameHostInfo,
							Assembly = newAssembly
						});
					}

					// The document is regenerated before the transform update and the per-host
					// commit.
					DocumentRefreshUtils.RegenerateDocument(_uiDoc.Document);
					FrameAssemblyUpdater.UpdateTransform(newAssembly, frameHostInfo, frameHostInfo.Fv.Normal, frameHostInfo.Fv.BottomToTop, false);
					GlobalTransaction.CommitTransactionWallPlus();

					// A cancel detected here comes after the commit, so the current host's
					// assembly stays.
					if (Progress.IsShown && Progress.WasTerminatedByUser)
					{
						cancelled = true;
						break;
					}
				}
			}
			finally
			{
				// Because this runs in `finally`, the progress window is closed even if the loop
				// throws.
				if (Progress.IsShown)
				{
					Progress.Hide(true);
				}
			}

			return cancelled;
		}

		private List<Element> GetSelected()
		{
			//selecting element
			var filter = new HostObjectSelectionFilter();
			return _uiDoc.GetSelectedElementsOrPrompt(filter, FramingLocalizationUtils.GetString("messageSelectFrameHost"));
		}
	}
}
