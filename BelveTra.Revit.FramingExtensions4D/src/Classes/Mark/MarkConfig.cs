/*
 * Holds, for one configuration type, the list of mark parameters for each stud type, and saves
 * that list to XML and reads it back. GetConfig first reads the saved file from the "Mark
 * Configurations" folder. If that works, it fixes the configuration type, lets RecheckVersions add
 * or drop entries to match the hard-coded defaults, and lets Refresh stamp every entry. If there
 * is no usable file, Init builds the list from a "Metric" library file or from the hard-coded
 * list, and Refresh runs on that result. Persist writes back to the same file name GetFileName
 * picks, and most steps swallow exceptions instead of raising them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities.AppDomainUtils;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark
{
	/// <summary>
	/// Serialized as XML: StudsMarkParameters and FrameConfigurationType are saved.
	/// FrameLinkInfoLayerType is not saved, so it is rebuilt by Refresh after each load.
	/// </summary>
	public class MarkConfig
	{
		/// <summary>
		/// Stays INVALID unless Refresh resolves a layer type from a frame host and layer; while
		/// INVALID, Refresh leaves FrameHostLinkFramingType on the entries untouched.
		/// </summary>
		private FrameLayerType _frameLinkInfoLayerType = FrameLayerType.INVALID;

		/// <summary>
		/// Leaves the list null until Init runs or deserialization assigns StudsMarkParameters.
		/// </summary>
		public MarkConfig()
		{
		}

		public List<StudMarkParameters> StudsMarkParameters
		{
			get{return _studsMarkParameters;}
			set{_studsMarkParameters = value;}
		}

		[XmlIgnore]
		public FrameLayerType FrameLinkInfoLayerType
		{
			get{return _frameLinkInfoLayerType;}
			set{_frameLinkInfoLayerType = value;}
		}

		/// <summary>
		/// Saved with the file, but GetConfig overwrites it with the requested type after loading;
		/// Persist uses it to pick the file name.
		/// </summary>
		public Config.ConfigurationType FrameConfigurationType
		{
			get{return _frameConfigurationType;}
			set{_frameConfigurationType = value;}
		}

		/// <summary>
		/// Always replaces the current list. With empty set to true the library file is skipped and
		/// only the hard-coded list is built, which is what RecheckVersions relies on for its
		/// reference set.
		/// </summary>
		public void Init(Config.ConfigurationType ct, bool empty = false)
		{
			_studsMarkParameters = new List<StudMarkParameters>();
			MarkConfig fromXml = null;
			try
			{
				if (!empty)
				{
					string path = ConfigAppDomain.GetComponentLibaryPath();
					string metricName = "Metric";
					path = Path.Combine(path, metricName);
					path = Path.Combine(path, GetFileName(ct));
					// A missing or unreadable file ends up in the empty catch, leaving fromXml
					// null so the hard-coded list below is used.
					fromXml = ApplicationData.DeserializeXmlFromPath(typeof(MarkConfig), path, false) as MarkConfig;
				}
			}
			catch
			{
			}
			if (fromXml != null)
			{
				// A library file is taken as it is, with no reconciliation against the defaults;
				// only GetConfig runs RecheckVersions.
				_studsMarkParameters = fromXml.StudsMarkParameters;
			}
			else
			{
				// BottomStud and TopStud are each added twice in this list, so lookups that take
				// the first match use the earlier entry.
				_studsMarkParameters.Add(new StudMarkParameters(StudType.BottomStud, new MarkParameters("Bottom Plate", "Bottom Plate", "Plate", "BP", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.TopStud, new MarkParameters("Top Plate", "Top Plate", "Plate", "TP", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.BottomPad, new MarkParameters("Bottom Plate", "Bottom Plate", "Plate", "BP", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.TopCover, new MarkParameters("Top Plate", "Top Plate", "Plate", "TP", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.BottomStud, new MarkParameters("Bottom Plate", "Bottom Plate", "Plate", "BP", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.TopStud, new MarkParameters("Top Plate", "Top Plate", "Plate", "TP", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.WallEndLEnd, new MarkParameters("Vertical Stud", "Vertical Stud", "Stud", "VS", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.WallEndFEnd, new MarkParameters("Vertical Stud", "Vertical Stud", "Stud", "VS", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.VerticalStud, new MarkParameters("Vertical Stud", "Vertical Stud", "Stud", "VS", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.KingStud, new MarkParameters("King Stud", "King Stud", "Stud", "KS", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.TrimmerStud, new MarkParameters("Trimmer", "Trimmer", "Stud", "TS", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.TopTrimmerStud, new MarkParameters("Top Trimmer", "Top Trimmer", "Stud", "TT", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.BottomTrimmerStud, new MarkParameters("Bottom Trimmer", "Bottom Trimmer", "Stud", "BT", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.TopCrippleStud, new MarkParameters("Top Cripple", "Top Cripple", "Stud", "TC", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.BottomCripleStud, new MarkParameters("Bottom Cripple", "Bottom Cripple", "Stud", "BC", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.SillStud, new MarkParameters("Sill Plate", "Sill Plate", "Plate", "SP", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.HeaderStud, new MarkParameters("Lintel", "Lintel Beam", "Beam", "LB", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.TopSupportHeaderStud, new MarkParameters("Top Header", "Top Header", "Plate", "THP", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.TJoinStud, new MarkParameters("Vertical Stud", "Vertical Stud", "Stud", "VS", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.RidgeStud, new MarkParameters("Ridge Stud", "Ridge Stud", "Stud", "RS", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.NoggingStud, new MarkParameters("Nogging", "Beam", "Beam", "NB", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.VerticalNoggingStud, new MarkParameters("Secondary Bridging/Nogging/Blocking", "Beam", "Beam", "NB", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.VerticalFreeNoggingStud, new MarkParameters("Secondary Bridging/Nogging/Blocking", "Beam", "Beam", "NB", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.BracingStud, new MarkParameters("Brace", "Brace", "Brace", "BB", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.BracingGroupStud, new MarkParameters("Brace Group", "Brace Group", "Brace Group", "BG", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.SheetingWallOrPart, new MarkParameters("Sheeting", "Sheeting", "Sheeting", "SH", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.Assembly, new MarkParameters("Assembly", "Assembly", "Assembly", "AS", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.VJoinStud, new MarkParameters("Vertical Stud", "Vertical Stud", "Stud", "VS", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.BlockStud, new MarkParameters("Block Stud", "Block Stud", "Stud", "BS", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.CutOpeningStud, new MarkParameters("Cut Openings", "Beam", "Beam", "CO", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.HorAdditionalElementStud, new MarkParameters("Support", "Support", "Support", "SP", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.VerAdditionalElementStud, new MarkParameters("SupportV", "SupportV", "SupportV", "SPV", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.VerAdditionalElementSupportStud, new MarkParameters("SupportV", "SupportV", "SupportV", "SPV", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.VerHoleElement, new MarkParameters("Hole", "Hole", "Hole", "HO", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.DetailsOnHorizontal, new MarkParameters("Connection", "Connection", "Connection", "C", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.DetailsOnVerticalFace, new MarkParameters("Connection", "Connection", "Connection", "C", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.DetailsOnStud, new MarkParameters("Connection", "Connection", "Connection", "C", "")));
				// Must run after the SheetingWallOrPart entry is added: this code is outside the
				// try block, so a failed Find would raise a null reference here.
				var sheetMd = _studsMarkParameters.Find(x => x.StudsType == StudType.SheetingWallOrPart);
				_studsMarkParameters.Add(new StudMarkParameters(StudType.Sheeting2, new MarkParameters(sheetMd.FramingMember, sheetMd.FramingMemberDescription, sheetMd.FramingMemberType, sheetMd.FramingMemberMark, sheetMd.CncConfiguration)));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.MainFramePart, new MarkParameters("Insulation", "Insulation", "Insulation", "IN", "")));
				_studsMarkParameters.Add(new StudMarkParameters(StudType.PreassembledOpening, new MarkParameters("Module", "Module", "Module", "MD", "")));
			}
		}

		/// <summary>
		/// Returns the first entry with the given stud type, or null when none matches or the list
		/// is null (First throws and the catch swallows it).
		/// </summary>
		public StudMarkParameters GetMarkParameters(StudType studType)
		{
			try
			{
				return StudsMarkParameters.First(x => x.StudsType == studType);
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Stamps every entry with the tool's current frame host string from global state; it runs
		/// before each save and at the end of Refresh.
		/// </summary>
		void SetFraming()
		{
			StudsMarkParameters.ForEach(x => x.Framing = GLOBAL_STATE.GetToolFrameHostString());
		}

		/// <summary>
		/// Needs FrameConfigurationType set before the call, since it chooses the target file; any
		/// failure while writing is silently ignored.
		/// </summary>
		public void Persist()
		{
			try
			{
				SetFraming();
				ApplicationData.SerializeXmlWithPath(this, Path.Combine(GetMarkPath(), GetFileName(FrameConfigurationType)));
			}
			catch
			{
			}
		}

		/// <summary>
		/// Example: for Batting it reads "&lt;mark folder&gt;/BattenMarkDefinitions.xml". If that
		/// yields a MarkConfig, the result is reconciled, refreshed and returned; otherwise, or on
		/// any exception, a default config is built for the same type.
		/// </summary>
		public static MarkConfig GetConfig(Config.ConfigurationType ct, FramingHost frameHost = null, CompoundStructureLayerInfo layer = null)
		{
			var fileName = GetFileName(ct);
			try
			{
				MarkConfig loadedFromXmlMarkParams = ApplicationData.DeserializeXmlFromPath(typeof(MarkConfig), Path.Combine(GetMarkPath(), fileName), false) as MarkConfig;
				if (loadedFromXmlMarkParams != null)
				{
					loadedFromXmlMarkParams.FrameConfigurationType = ct;
					// Runs before Refresh so entries added by the reconciliation are stamped as
					// well.
					RecheckVersions(loadedFromXmlMarkParams, ct);
					Refresh(loadedFromXmlMarkParams, frameHost, layer);
					return loadedFromXmlMarkParams;
				}
			}
			catch
			{
			}
			// Init may still load the Metric library file for this type before falling back to the
			// hard-coded list.
			MarkConfig defaultMarkConfig = new MarkConfig();
			defaultMarkConfig.Init(ct);
			defaultMarkConfig.FrameConfigurationType = ct;
			Refresh(defaultMarkConfig, frameHost, layer);
			return defaultMarkConfig;
		}

		/// <summary>
		/// The path is the common tool folder plus "Mark Configurations". For wood framing CLT or
		/// smart documentation it is returned without creating the folder; otherwise the folder is
		/// created if missing, and errors are ignored with the path still returned.
		/// </summary>
		static string GetMarkPath()
		{
			var res = Path.Combine(ConfigurationRepositoryPathUtils.GetPathToCommonToolFolder(), "Mark Configurations");
			try
			{
				if (ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation())
					return res;
				if (!Directory.Exists(res))
					Directory.CreateDirectory(res);
			}
			catch
			{
				// ignored
			}
			return res;
		}

		/// <summary>
		/// Order matters: configuration type and layer description come first, then the optional
		/// link layer type, then the framing string. An exception at any step skips every later
		/// step, including SetFraming.
		/// </summary>
		static void Refresh(MarkConfig fromXml, FramingHost frameHost = null, CompoundStructureLayerInfo layer = null)
		{
			try
			{
				if (fromXml != null)
				{
					fromXml.StudsMarkParameters.ForEach(x => x.ConfigurationType = fromXml.FrameConfigurationType);
					fromXml.StudsMarkParameters.ForEach(x => x.FramingLayer = fromXml.FrameConfigurationType.GetDescription());
					// Without both a host and a layer, the link layer type keeps its current
					// value, which is INVALID for fresh or deserialized objects because the
					// property is not saved.
					if (frameHost != null && layer != null)
					{
						var infos = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(frameHost.ParentHost.GetHostObjectType());
						if (infos != null)
							fromXml.FrameLinkInfoLayerType = infos.FindInConfig(frameHost.Document, layer).FramingLayerType;
					}
					if (fromXml.FrameLinkInfoLayerType != FrameLayerType.INVALID)
						fromXml.StudsMarkParameters.ForEach(x => x.FrameHostLinkFramingType = fromXml.FrameLinkInfoLayerType.GetDescription());
					fromXml.SetFraming();
				}
			}
			catch
			{
				// ignored
			}
		}

		/// <summary>
		/// Prefixes the base name for seven known types; for example, Steel gives
		/// "MetalMarkDefinitions.xml" and WoodLog gives "LogMarkDefinitions.xml". Any other type
		/// uses the bare "MarkDefinitions.xml".
		/// </summary>
		static string GetFileName(Config.ConfigurationType ct)
		{
			try
			{
				switch (ct)
				{
					case Config.ConfigurationType.VerticalSiding:
						return "VerticalSiding" + _configXmlFileName;
					case Config.ConfigurationType.Siding:
						return "Siding" + _configXmlFileName;
					case Config.ConfigurationType.Batting:
						return "Batten" + _configXmlFileName;
					case Config.ConfigurationType.WoodLog:
						return "Log" + _configXmlFileName;
					case Config.ConfigurationType.WoodNailer:
						return "Nailer" + _configXmlFileName;
					case Config.ConfigurationType.SecondaryFrame:
						return "SecondaryFrame" + _configXmlFileName;
					case Config.ConfigurationType.Steel:
						return "Metal" + _configXmlFileName;
				}
			}
			catch
			{
				// ignored
			}
			return _configXmlFileName;
		}

		/// <summary>
		/// Matches entries only by StudsType. Stud types in the defaults but not in the loaded list
		/// are added, and types no longer in the defaults are removed. Example: a file without
		/// BottomPad gains one, copied from its BottomStud entry when one exists.
		/// </summary>
		static void RecheckVersions(MarkConfig fromXml, Config.ConfigurationType ct)
		{
			try
			{
				if (fromXml != null)
				{
					MarkConfig defaultConfig = new MarkConfig();
					defaultConfig.Init(ct, true);
					List<StudMarkParameters> neededButNotExisting = defaultConfig.StudsMarkParameters.FindAll(x => !fromXml.StudsMarkParameters.Any(y => y.StudsType == x.StudsType)).ToList();
					List<StudMarkParameters> existingButNotNeeded = fromXml.StudsMarkParameters.FindAll(x => !defaultConfig.StudsMarkParameters.Any(y => y.StudsType == x.StudsType)).ToList();
					if (neededButNotExisting.Count > 0)
					{
						// BottomPad and TopCover are inserted next to their plates here and taken
						// out of the list, so the AddRange below does not add them a second time.
						CopyTopBottomPadCoverDataFromPlates(neededButNotExisting, fromXml.StudsMarkParameters);
						fromXml.StudsMarkParameters.AddRange(neededButNotExisting);
					}
					if (existingButNotNeeded.Count > 0)
						fromXml.StudsMarkParameters.RemoveAll(x => existingButNotNeeded.Any(y => y.StudsType == x.StudsType));
				}
			}
			catch
			{
				// ignored
			}
		}

		/// <summary>
		/// For a missing BottomPad, copies the values of the existing BottomStud entry and inserts
		/// it at that entry's index, so it sits just before it; TopCover is handled the same way
		/// with TopStud. If the plate is absent, the pad or cover stays in the list and is later
		/// appended with default values. Separate try blocks keep a failure in the first case from
		/// skipping the second.
		/// </summary>
		static void CopyTopBottomPadCoverDataFromPlates(List<StudMarkParameters> neededButNotExisting, List<StudMarkParameters> fromXmlStudsMarkParameters)
		{
			try
			{
				var bottomPadToAdd = neededButNotExisting.Find(x => x.StudsType == StudType.BottomPad);
				if (bottomPadToAdd != null)
				{
					var plateBottom = fromXmlStudsMarkParameters.Find(x => x.StudsType == StudType.BottomStud);
					if (plateBottom != null)
					{
						plateBottom.CopyValuesTo(bottomPadToAdd);
						fromXmlStudsMarkParameters.Insert(fromXmlStudsMarkParameters.FindIndex(x => x.StudsType == StudType.BottomStud), bottomPadToAdd);
						neededButNotExisting.Remove(bottomPadToAdd);
					}
				}
			}
			catch
			{
				// ignored
			}
			try
			{
				var topCoverToAdd = neededButNotExisting.Find(x => x.StudsType == StudType.TopCover);
				if (topCoverToAdd != null)
				{
					var plateTop = fromXmlStudsMarkParameters.Find(x => x.StudsType == StudType.TopStud);
					if (plateTop != null)
					{
						plateTop.CopyValuesTo(topCoverToAdd);
						fromXmlStudsMarkParameters.Insert(fromXmlStudsMarkParameters.FindIndex(x => x.StudsType == StudType.TopStud), topCoverToAdd);
						neededButNotExisting.Remove(topCoverToAdd);
					}
				}
			}
			catch
			{
				// ignored
			}
		}

		private List<StudMarkParameters> _studsMarkParameters;
		private Config.ConfigurationType _frameConfigurationType;
		private static string _configXmlFileName = "MarkDefinitions.xml";

	}

}
