/*
 * Creates a Revit model group from framed hosts the user picks and tags it as the original of its
 * group type. PromtToCreateGroup first asks FramedFrameHostProvider for the hosts and then
 * PromptForGroupNameProvider for a name. It gathers each host's frame beams, parent host and
 * openings and creates the group. It then stores a FrameGroupInfo holding the group's own id and
 * renames the group type. Cancelling either prompt leaves the document unchanged.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ac.Mui;
using BelveTra.Common.UI;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Create.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Create {
	public class GroupCreater {
		private IProvider<List<WallAndFrames>> _frameHostProvider;
		private IProvider<string> _groupNameProvider;
		private UIDocument _uiDoc;

		public GroupCreater(UIDocument uiDoc, string title) {
			this._uiDoc = uiDoc;
			_frameHostProvider = new FramedFrameHostProvider(_uiDoc);
			_groupNameProvider = new PromptForGroupNameProvider(title, uiDoc.Document);
		}

		/// <summary>
		/// Document.Create.NewGroup only works inside an open transaction, which this method does
		/// not start, so the caller must provide one. It returns Succeeded in every case, including
		/// when the user cancels.
		/// </summary>
		public Result PromtToCreateGroup() {
			List<WallAndFrames> selected = _frameHostProvider.Provide();
			if (selected.Any()) {
				string groupName = _groupNameProvider.Provide();
				if (!string.IsNullOrWhiteSpace(groupName)) {
					var newObjects = GetGroupElements(selected);
					Group group = this._uiDoc.Document.Create.NewGroup(newObjects.Select(x => x.Id).ToList());
					if (group != null) {
						FrameGroupInfoProvider infoProvider = new FrameGroupInfoProvider();
						// Storing the group's own id lets FrameGroupInfo.IsOriginalGroup later
						// pick out this instance among the groups of the same type.
						FrameGroupInfo info = new FrameGroupInfo(group.Id.ToString());
						infoProvider.SetValue(group, info);
						// A failed rename is ignored, and the group keeps its default type name.
						try {
							group.GroupType.Name = groupName;
						}
						catch {
						}
					}
				}
			}

			return Result.Succeeded;
		}

		private List<Element> GetGroupElements(List<WallAndFrames> selected) {
			List<Element> items = new List<Element>();
			foreach (WallAndFrames wall in selected) {
				items.AddRange(wall.GetAllFrameBeams(_uiDoc.Document));
				items.Add(wall.FrameHost.ParentHost);
				items.AddRange(FrameOpeningUtils.GetFrameHostOpenings(wall.FrameHost, true));
			}
			return items;
		}
	}

	public class PromptForGroupNameProvider : IProvider<string> {
		private string _title;
		/// <summary>
		/// Existing group type names, read once at construction; types created after that are not
		/// in the list.
		/// </summary>
		private List<string> _unavailableNames = new List<string>();
		public PromptForGroupNameProvider(string title, Document doc) {
			_title = title;
			_unavailableNames = CollectorUtils.GetElementTypes<GroupType>(doc).Select(x => x.Name).ToList();
		}

		/// <summary>
		/// Loops until the user confirms a free name or cancels. A taken name shows a message and
		/// reopens the dialog prefilled with that name. The check is case-sensitive and uses the
		/// trimmed text, but the value returned is the text as typed. Cancel returns null.
		/// </summary>
		public string Provide() {
			string message = "New Group";
			while (true) {
				var view = new CommonControls.UI.GetValueViews.GetValue(false) {
					Title = this._title,
					labelValue = {
						Content = Localization.GetString("globalCaptionGroupName")
					},
					tbValue = {
						Text = message
					}
				};

				RevitOwnerWindowHandler.SetOwner(view);
				view.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
				var value = view.ShowDialog();
				if (value.HasValue && value.Value) {
					string name = view.tbValue.Text.Trim();
					if (_unavailableNames.Contains(name)) {
						Revit.Extentions.Utilities.MessageBoxUtilities.ShowMessage1(String.Format("Name '{0}' is already occupied. Pick new name.", name), System.Windows.Forms.MessageBoxIcon.Exclamation, true, false);
						message = name;
						continue;
					}
					return view.tbValue.Text;
				}
				break;
			}
			return null;
		}
	}

	public class FramedFrameHostProvider : IProvider<List<WallAndFrames>> {
		private UIDocument _uiDoc;
		public FramedFrameHostProvider(UIDocument uiDoc) {
			this._uiDoc = uiDoc;
		}
		public List<WallAndFrames> Provide() {
			// Uses the current selection or prompts for a multi-selection with a
			// HostObjectNotInGroup filter, then wraps each picked host in WallAndFrames.
			var frames = FramedHostObjectSelectionManager.GetSelectedOrPromtWithMultiSelect(_uiDoc, FramingLocalizationUtils.GetString("globalMessageMultiSelectElementsForGroup", ""), new HostObjectNotInGroup());
			return frames.Select(x => WallAndFrames.Get(x)).ToList();
		}
	}
}
