/*
 * Records that tie one shared opening segment to a sill, a header, or a single top-support header,
 * each with a settings object copied from an opening or from default opening settings. The three
 * container classes build these records from default settings through AddSharedSegment, append
 * them without duplicate checks, and look them up by opening UID, by in-between join, or by
 * in-between UID. Revit document, frame vector and data-provider references are marked XmlIgnore,
 * so only the geometry, settings and UIDs take part in XML serialization. A simple header record
 * can also be built from an older combined header record by taking over its top-support header.
 */
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
	#region headers

	public class SharedSegmentAndSillHeaderBase
	{
		private string _uid;

		/// <summary>
		/// Excluded from XML serialization; constructors that receive a TotalFrame replace this
		/// default with the frame's provider.
		/// </summary>
		[XmlIgnore]
		public IFamilySymbolAndDimensionDataProvider FamilySymbolAndDimensionProvider = new FamilySymbolAndDimensionDataProvider();
		public SharedSegmentAndSillHeaderBase()
		{
		}

		/// <summary>
		/// Lazily assigns a new GUID string on the first read when none was set. A value set before
		/// that, such as one restored from XML or copied from an old record, is kept, and the
		/// identity stays fixed after the first read.
		/// </summary>
		public string Uid
		{
			get
			{
				if(_uid == null)
				{
					_uid = System.Guid.NewGuid().ToString();
				}
				return _uid;
			}
			set
			{
				_uid = value;
			}
		}
		public SharedOpeningSegmentWithInBetweens SharedSegment { get; set; }

		/// <summary>
		/// Any null in the SharedSegment chain is caught and reported as false, so callers can scan
		/// lists without null checks.
		/// </summary>
		internal bool ContainsSegmentByOpeningUid(string openingUid)
		{
			try
			{
				return SharedSegment.SharedSegment.SharedBetween.Contains(openingUid);
			}
			catch { }

			return false;
		}
	}
	public class SharedSegmentAndSill : SharedSegmentAndSillHeaderBase
	{
		[XmlIgnore]
		public Document Doc { get; set; }
		[XmlIgnore]
		public FrameVectorBase Fv { get; set; }
		#region opening sill
		public OpeningSill Sill { get; set; }
		public OpeningSillSettings SillSettings { get; set; }
		public double CurrentLayerWidth { get; set; }

		public SharedSegmentAndSill()
		{
		}

		/// <summary>
		/// The joined-opening configurations of the in-between joins along this sill's shared
		/// segment (empty when there is none).
		/// </summary>
		[XmlIgnore]
		public IEnumerable<JoinedOpeningConfig> InBetweens =>
			SharedSegment?.InBetweens?.Where(x => x?.Config != null).Select(x => x.Config) ?? Enumerable.Empty<JoinedOpeningConfig>();

		/// <summary>
		/// Sets only the layer width; AddSharedSegment fills the document, frame vector, segment
		/// and sill through an object initializer.
		/// </summary>
		public SharedSegmentAndSill(double currentLayerWidth)
		{
			CurrentLayerWidth = currentLayerWidth;
		}

		/// <summary>
		/// Delegates with the frame's vector and current layer width, then swaps in the frame's
		/// data provider.
		/// </summary>
		public SharedSegmentAndSill(FrameOpening fOpening, Document doc, TotalFrame frame) : this(fOpening, doc, frame.CommonWallFrameInfo.FrameV, frame.GetCurrentLayerWidth())
		{
			FamilySymbolAndDimensionProvider = frame.GetIFamilySymbolAndDimensionDataProvider();
		}

		/// <summary>
		/// With a null opening only CurrentLayerWidth is set. Otherwise Sill refers to the
		/// opening's own sill object, and the new settings are built from that sill and the opening
		/// settings.
		/// </summary>
		private SharedSegmentAndSill(FrameOpening fOpening, Document doc, FrameVectorBase fv, double currentLayerWidth) : this(currentLayerWidth)
		{
			if(fOpening != null)
			{
				Doc = doc;
				Fv = fv;
				Sill = fOpening.OpeningSill;
				SillSettings = new OpeningSillSettings();
				SillSettings.SillType = Sill.SillType;
				SillSettings.CustomConnection = fOpening.OpeningSettings.CustomSillType;
				SillSettings.IsSkylightLike = Sill.IsSkylightLike;
				SillSettings.RotateBySlope = Sill.RotateBySlope;
				SillSettings.SillLayeredTypes = fOpening.OpeningSettings.SillLayeredTypes;
			}
		}

		/// <summary>
		/// Stores the settings and writes type, skylight flag and slope rotation onto Sill, so Sill
		/// must already exist. CustomConnection and SillLayeredTypes live only in the settings
		/// object.
		/// </summary>
		public void SetSillSettings(OpeningSillSettings sillSettings)
		{
			SillSettings = sillSettings;
			Sill.SillType = SillSettings.SillType;
			Sill.IsSkylightLike = SillSettings.IsSkylightLike;
			Sill.RotateBySlope = sillSettings.RotateBySlope;
		}

		/// <summary>
		/// Decided by the sill's current type, which SetSillSettings keeps in step with the
		/// settings.
		/// </summary>
		public bool IsCustom()
		{ 
			return OpeningSillTypeUtils.IsCustomSill(Sill.SillType);
		}

		public class OpeningSillSettings
		{
			public SillLayeredTypes<SerializedTypeByDepth> SillLayeredTypes { get; set; }
			public CustomConnectionBase CustomConnection { get; set; }
			public OpeningSillType SillType { get; set; }
			public bool IsSkylightLike { get; set; }
			public bool RotateBySlope { get; set; }
		}
		#endregion
	}

	public class OpeningHeaderSettings
	{
		public LayeredTypes<SerializedTypeByDepth> HeaderLayeredTypes { get; set; }
		public OpeningHeaderType HeaderType { get; set; }
		public CustomConnectionBase CustomConnection { get; set; }
		public bool IsSkylightLike { get; set; }
		public bool RotateBySlope { get; set; }
	}

	/// <summary>
	/// Adds a second header for the top support, with its own settings alongside the base Header
	/// and HeaderSettings.
	/// </summary>
	public class SharedSegmentAndHeader : SharedSegmentAndHeaderSimple
	{
		public OpeningHeader TopSupportHeader { get; set; }
		public OpeningHeaderSettings TopSupportHeaderSettings { get; set; }
		public SharedSegmentAndHeader()
		{
		}

		public SharedSegmentAndHeader(Document doc, FrameVectorBase fv, double currentLayerWidth) : base(doc, fv, currentLayerWidth)
		{
		}

		public SharedSegmentAndHeader(FrameOpening fOpening, Document doc, TotalFrame frame) : this(fOpening, doc, frame.CommonWallFrameInfo.FrameV, frame.GetCurrentLayerWidth())
		{
			FamilySymbolAndDimensionProvider = frame.GetIFamilySymbolAndDimensionDataProvider();
		}

		/// <summary>
		/// When an opening is given, both fOpening.OpeningHeader and fOpening.TopSupportHeader are
		/// dereferenced, so both must be set. Each settings object draws its custom connection and
		/// layered types from a different property of the opening settings.
		/// </summary>
		public SharedSegmentAndHeader(FrameOpening fOpening, Document doc, FrameVectorBase fv, double currentLayerWidth) : this(doc, fv, currentLayerWidth)
		{
			if(fOpening != null)
			{
				Header = fOpening.OpeningHeader;
				HeaderSettings = new OpeningHeaderSettings();
				HeaderSettings.HeaderType = Header.HeaderType;
				HeaderSettings.CustomConnection = fOpening.OpeningSettings.CustommHeaderType;
				HeaderSettings.IsSkylightLike = Header.IsSkylightLike;
				HeaderSettings.RotateBySlope = Header.RotateBySlope;
				HeaderSettings.HeaderLayeredTypes = fOpening.OpeningSettings.HeaderTypes;

				TopSupportHeader = fOpening.TopSupportHeader;
				TopSupportHeaderSettings = new OpeningHeaderSettings();
				TopSupportHeaderSettings.HeaderType = TopSupportHeader.HeaderType;
				TopSupportHeaderSettings.CustomConnection = fOpening.OpeningSettings.CustommTopSupportHeaderType;
				TopSupportHeaderSettings.IsSkylightLike = TopSupportHeader.IsSkylightLike;
				TopSupportHeaderSettings.RotateBySlope = TopSupportHeader.RotateBySlope;
				TopSupportHeaderSettings.HeaderLayeredTypes = fOpening.OpeningSettings.TopSupportHeaderTypes;
			}
		}

		/// <summary>
		/// Updates only the main Header. TopSupportHeader and TopSupportHeaderSettings are left as
		/// they are.
		/// </summary>
		internal void SetHeaderSettings(OpeningHeaderSettings headerSettings)
		{
			HeaderSettings = headerSettings;
			Header.HeaderType = headerSettings.HeaderType;
			Header.IsSkylightLike = headerSettings.IsSkylightLike;
			Header.RotateBySlope = headerSettings.RotateBySlope;
		}
	}
	public class SharedSegmentAndHeaderSimple : SharedSegmentAndSillHeaderBase
	{
		public OpeningHeader Header { get; set; }
		public OpeningHeaderSettings HeaderSettings { get; set; }

		[XmlIgnore]
		public Document Doc { get; set; }
		[XmlIgnore]
		public FrameVectorBase Fv { get; set; }
		public double CurrentLayerWidth { get; set; }
		public SharedSegmentAndHeaderSimple()
		{
		}

		public SharedSegmentAndHeaderSimple(Document doc, FrameVectorBase fv, double currentLayerWidth)
		{
			Doc = doc;
			Fv = fv;
			CurrentLayerWidth = currentLayerWidth;
		}
		/// <summary>
		/// Converts an old combined header record into a simple one. It takes the old top-support
		/// header and its settings, and keeps the old Uid and shared segment so UID-based lookups
		/// still find it.
		/// </summary>
		public SharedSegmentAndHeaderSimple(SharedSegmentAndHeader oldFormatTopSupport, Document doc, TotalFrame frame) : this(doc, frame.CommonWallFrameInfo.FrameV, frame.GetCurrentLayerWidth())
		{	
			Header = oldFormatTopSupport.TopSupportHeader;
			HeaderSettings = oldFormatTopSupport.TopSupportHeaderSettings;
			Uid = oldFormatTopSupport.Uid;
			SharedSegment = oldFormatTopSupport.SharedSegment;
			FamilySymbolAndDimensionProvider = frame.GetIFamilySymbolAndDimensionDataProvider();
		}
		internal void SetHeaderSettings(OpeningHeaderSettings headerSettings)
		{
			HeaderSettings = headerSettings;
			Header.HeaderType = headerSettings.HeaderType;
			Header.IsSkylightLike = headerSettings.IsSkylightLike;
			Header.RotateBySlope = headerSettings.RotateBySlope;
		}

		public bool IsCustom()
		{
			return OpeningHeaderTypeUtils.IsCustomHeader(Header.HeaderType);
		}
	}
	#endregion
	/// <summary>
	/// Holds every sill record of the frame's shared opening segments.
	/// </summary>
	public class SharedSills
	{
		public List<SharedSegmentAndSill> SharedSegments { get => _sharedSegments; set => _sharedSegments = value; }

		private List<SharedSegmentAndSill> _sharedSegments = new List<SharedSegmentAndSill>();

		public SharedSills()
		{
		}

		/// <summary>
		/// Matches in-between joins with Equals. A null argument returns an empty list. Unlike the
		/// UID variant, there is no catch here.
		/// </summary>
		internal List<SharedSegmentAndSill> FindSegmentByInBetween(InBetweenVerticalOpeningJoin inBetween)
		{
			if(inBetween != null)
				return SharedSegments.FindAll(seg => seg.SharedSegment.InBetweens.Any(inB => inB.Equals(inBetween)));
            return new List<SharedSegmentAndSill>();
        }

		/// <summary>
		/// Creates the sill on the segment's profile line before calling SetSillSettings, which
		/// writes into that sill. SillLayeredTypes is not taken from the defaults, so it stays
		/// null. The record is appended even if the segment is already listed.
		/// </summary>
		public SharedSegmentAndSill AddSharedSegment(SharedOpeningSegmentWithInBetweens sharedSegment, DefaultOpeningFrameInfoBase openingSettings, Document doc, FrameVectorBase fv, double currentLayerWidth)
		{
			SharedSegmentAndSill sharedSillAndHeader = new SharedSegmentAndSill(currentLayerWidth) { Doc = doc, Fv = fv, SharedSegment = sharedSegment, Sill = new OpeningSill(sharedSegment.SharedSegment.Segment.ProfileCurve.GetLine()) };
			var sillLocalSettings = new SharedSegmentAndSill.OpeningSillSettings();
			sillLocalSettings.SillType = openingSettings.SillType;
			sillLocalSettings.CustomConnection = openingSettings.CustomSillType;
			sillLocalSettings.IsSkylightLike = openingSettings.SillIsSkylightLike;
			sillLocalSettings.RotateBySlope = openingSettings.SillRotateBySlope;
			sharedSillAndHeader.SetSillSettings(sillLocalSettings);

			SharedSegments.Add(sharedSillAndHeader);

			return sharedSillAndHeader;
		}

		/// <summary>
		/// Returns the first record whose segment is shared with the opening. It returns null when
		/// none matches or when a record's chain is incomplete.
		/// </summary>
		internal SharedSegmentAndSill FindSegmentByOpeningUid(string openingUid)
		{
			try
			{
				return SharedSegments.Find(x => x.SharedSegment.SharedSegment.SharedBetween.Contains(openingUid));
			}
			catch { }
			return null;
		}

		/// <summary>
		/// An exception from any record, such as null InBetweens, discards all matches and returns
		/// an empty list.
		/// </summary>
		internal List<SharedSegmentAndSill> FindSegmentByInBetweenUid(string inBetweenUid)
		{
			try
			{
				return SharedSegments.FindAll(seg => seg.SharedSegment.InBetweens.Any(inB => inB.Uid == inBetweenUid));
			}
			catch { }
			return new List<SharedSegmentAndSill>();
		}
	}
	public class SharedHeaders
	{
		public List<SharedSegmentAndHeader> SharedSegments { get => _sharedSegments; set => _sharedSegments = value; }

		private List<SharedSegmentAndHeader> _sharedSegments = new List<SharedSegmentAndHeader>();

		public SharedHeaders()
		{
		}

		internal List<SharedSegmentAndHeader> FindSegmentByInBetween(InBetweenVerticalOpeningJoin inBetween)
		{
			if(inBetween != null)
				return SharedSegments.FindAll(seg => seg.SharedSegment.InBetweens.Any(inB => inB.Equals(inBetween)));
            return new List<SharedSegmentAndHeader>();
        }

		internal List<SharedSegmentAndHeader> FindSegmentByInBetweenUid(string inBetweenUid)
		{
			try
			{
				return SharedSegments.FindAll(seg => seg.SharedSegment.InBetweens.Any(inB => inB.Uid == inBetweenUid));
			}
			catch { }
			return new List<SharedSegmentAndHeader>();
		}

		/// <summary>
		/// The header is built on the segment's straight line, then its TopSegment gets the
		/// segment's own profile curve object. Skylight and slope flags come from the header
		/// defaults; HeaderLayeredTypes and the top-support header stay unset.
		/// </summary>
		public SharedSegmentAndHeader AddSharedSegment(SharedOpeningSegmentWithInBetweens sharedSegment, DefaultOpeningFrameInfoBase openingSettings, Document doc, FrameVectorBase fv, double currentLayerWidth)
		{
			SharedSegmentAndHeader sharedSillAndHeader = new SharedSegmentAndHeader(doc, fv, currentLayerWidth);
			sharedSillAndHeader.SharedSegment = sharedSegment;
			sharedSillAndHeader.Header = new OpeningHeader(sharedSegment.SharedSegment.Segment.ProfileCurve.GetLine());
			sharedSillAndHeader.Header.TopSegment.ProfileCurve = sharedSegment.SharedSegment.Segment.ProfileCurve;
			var headerSettings = new OpeningHeaderSettings();
			headerSettings.CustomConnection = openingSettings.CustommHeaderType;
			headerSettings.HeaderType = openingSettings.HeaderType;
			headerSettings.IsSkylightLike = openingSettings.HeaderIsSkylightLike;
			headerSettings.RotateBySlope = openingSettings.HeaderRotateBySlope;
			sharedSillAndHeader.SetHeaderSettings(headerSettings);

			SharedSegments.Add(sharedSillAndHeader);

			return sharedSillAndHeader;
		}

		/// <summary>
		/// Goes through ContainsSegmentByOpeningUid, so a record with an incomplete chain counts as
		/// no match instead of ending the search.
		/// </summary>
		internal SharedSegmentAndHeader FindSegmentByOpeningUid(string openingUid)
		{
			try
			{
				return SharedSegments.Find(x => x.ContainsSegmentByOpeningUid(openingUid));
			}
			catch { }
			return null;
		}
	}
	public class SharedHeadersSimple
	{
		public List<SharedSegmentAndHeaderSimple> SharedSegments { get => _sharedSegments; set => _sharedSegments = value; }

		private List<SharedSegmentAndHeaderSimple> _sharedSegments = new List<SharedSegmentAndHeaderSimple>();

		public SharedHeadersSimple()
		{
		}

		internal List<SharedSegmentAndHeaderSimple> FindSegmentByInBetween(InBetweenVerticalOpeningJoin inBetween)
		{
			if(inBetween != null)
				return SharedSegments.FindAll(seg => seg.SharedSegment.InBetweens.Any(inB => inB.Equals(inBetween)));
            return new List<SharedSegmentAndHeaderSimple>();
        }

		internal List<SharedSegmentAndHeaderSimple> FindSegmentByInBetweenUid(string inBetweenUid)
		{
			try
			{
				return SharedSegments.FindAll(seg => seg.SharedSegment.InBetweens.Any(inB => inB.Uid == inBetweenUid));
			}
			catch { }
			return new List<SharedSegmentAndHeaderSimple>();
		}

		/// <summary>
		/// Only the top-support type and custom connection come from the defaults. IsSkylightLike
		/// and RotateBySlope keep their default of false, and SetHeaderSettings writes those false
		/// values onto the new header.
		/// </summary>
		public SharedSegmentAndHeaderSimple AddSharedSegment(SharedOpeningSegmentWithInBetweens sharedSegment, DefaultOpeningFrameInfoBase openingSettings, Document doc, FrameVectorBase fv, double currentLayerWidth)
		{
			SharedSegmentAndHeaderSimple sharedSillAndHeader = new SharedSegmentAndHeaderSimple(doc, fv, currentLayerWidth);
			sharedSillAndHeader.SharedSegment = sharedSegment;
			sharedSillAndHeader.Header = new OpeningHeader(sharedSegment.SharedSegment.Segment.ProfileCurve.GetLine());
			sharedSillAndHeader.Header.TopSegment.ProfileCurve = sharedSegment.SharedSegment.Segment.ProfileCurve;
			var headerSettings = new OpeningHeaderSettings();
			headerSettings.HeaderType = openingSettings.TopSupportHeaderType;
			headerSettings.CustomConnection = openingSettings.CustommTopSupportHeaderType;
			sharedSillAndHeader.SetHeaderSettings(headerSettings);

			SharedSegments.Add(sharedSillAndHeader);

			return sharedSillAndHeader;
		}

		internal SharedSegmentAndHeaderSimple FindSegmentByOpeningUid(string openingUid)
		{
			try
			{
				// Unlike SharedHeaders, the chain is dereferenced directly, so one incomplete
				// record makes the whole lookup return null.
				return SharedSegments.Find(x => x.SharedSegment.SharedSegment.SharedBetween.Contains(openingUid));
			}
			catch { }
			return null;
		}
	}
}
