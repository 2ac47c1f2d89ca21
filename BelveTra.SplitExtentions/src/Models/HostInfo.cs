/*
 * Keeps the split data stored for one host element: its guid, layer and a list of host sides, each
 * holding main and side panels. The record is written as XML attributes through a persistence
 * schema. The static lookups load every stored record from the schema and pick one by guid. The
 * "OrInit" variants return a new record when none matches and attach the schema, which SaveInfo
 * needs. The Add methods create a side on first use. FillLayoutCurves fills panel curves from the
 * document and from external curves, then drops sides that have neither valid curves nor created
 * panels.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.GeometryAnalyzer.HostModel;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Persistance.Schemas;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace BelveTra.SplitExtentions.Models
{
	public class HostInfo
	{
		/// <summary>
		/// Not serialized, so it must be assigned before SaveInfo; both GetHostInfoForElementOrInit
		/// overloads set it.
		/// </summary>
		[XmlIgnore]
		public HostInfoPersistanceSchema PersistanceSchema { get; set; }

		[XmlAttribute()]
		public string HostGuid { get; set; }
		
		/// <summary>
		/// A record built without a stored layer defaults to Exterior.
		/// </summary>
		private LayerType _layer = LayerType.Exterior;
		[XmlAttribute()]
		public LayerType Layer
		{
			get { return _layer; }
			set { _layer = value; }
		}

		private List<HostSide> _hostSides = new List<HostSide>();
		public List<HostSide> HostSides
		{
			get { return _hostSides; }
			set { _hostSides = value; }
		}
		public HostInfo()
		{

		}

		public void SaveInfo( Document doc, string guid, LayerType layerType, LayoutCurvePersistanceSchema curvePersistanceSchema = null )
		{
			HostGuid = guid;
			Layer = layerType;
			// The host record is saved before curves are pruned and saved, so it is written
			// even if a later curve save throws; any exception is passed on to the caller.
			PersistanceSchema.Save( doc, this );
			// Pruning runs before the save loop, so the loop below goes over each side's curves
			// after pruning.
			HostSides.ForEach( hs => hs.RemoveAllInvalidLayoutCurves() );
			HostSides.ForEach( hs => hs.AllPanelCurves.ForEach( lc => lc.SaveInfo( lc.ModelCurve, curvePersistanceSchema ) ) );
		}

		/// <summary>
		/// Never returns null: either the stored record or a new empty one, with the given schema
		/// attached in both cases.
		/// </summary>
		public static HostInfo GetHostInfoForElementOrInit( Document doc, HostInfoPersistanceSchema persistanceSchema, string guid )
		{
			HostInfo hostInfo = GetHostInfoForElement( doc, persistanceSchema, guid );
			if( hostInfo == null ) { hostInfo = new HostInfo(); }
			if( hostInfo != null ) { hostInfo.PersistanceSchema = persistanceSchema; }
			return hostInfo;
		}

		/// <summary>
		/// wasInitialized is true only when no stored record matched the guid and a new one was
		/// created.
		/// </summary>
		public static HostInfo GetHostInfoForElementOrInit(
			Document doc,
			HostInfoPersistanceSchema persistanceSchema,
			string guid,
			out bool wasInitialized
			)
		{
			wasInitialized = false;
			HostInfo hostInfo = GetHostInfoForElement( doc, persistanceSchema, guid );
			if( hostInfo == null ) 
			{ 
				hostInfo = new HostInfo();
				wasInitialized = true;
			}
			if( hostInfo != null ) { hostInfo.PersistanceSchema = persistanceSchema; }
			return hostInfo;
		}

		/// <summary>
		/// Returns null when the schema is null, when GetAll yields nothing, or when no guid
		/// matches; with duplicate guids the first stored record wins.
		/// </summary>
		public static HostInfo GetHostInfoForElement( Document doc, HostInfoPersistanceSchema persistanceSchema, string guid )
		{
			HostInfo hostInfo = null;
			var hostInfos = persistanceSchema?.GetAll( doc );
			if( CollectionUtils.IsNullOrEmptyIList( hostInfos ) is false )
			{
				hostInfo = hostInfos.Find( x => x.HostGuid == guid );
			}
			return hostInfo;
		}

		/// <summary>
		/// The side is keyed by the face guid and created on first use; a panel whose GUID is
		/// already on the side is not added again. Any exception is caught and dropped, so callers
		/// get no sign of failure.
		/// </summary>
		public void AddSidePanelForHostSide( HostFaceM hostFaceM, SidePanel panel )
		{
			try
			{
				var side = HostSides.Find( x => x.Guid == hostFaceM.Guid );
				if( side == null ) 
				{
					side = new HostSide();
					side.HostGuid = hostFaceM.ParentHostM.Guid;
					side.Guid = hostFaceM.Guid;
					side.Layer = hostFaceM.Layer;
					HostSides.Add( side );
				}

				if( side != null )
				{
					if(	side.SidePanels.Any( sp => sp.GUID == panel.GUID ) 
						is false ) 
					{ 
						side.SidePanels.Add( panel ); 
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// A new side also copies the face vectors and this panel's applied settings; later panels
		/// on the same side do not change them.
		/// </summary>
		public void AddSidePanelForHostSide( HostFaceM hostFaceM, SplitType splitType, MainPanel panel, bool replace = false )
		{
			try
			{
				var side = HostSides.Find( x => x.Guid == hostFaceM.Guid );
				if( side == null )
				{
					side = new HostSide();
					side.SplitBy = splitType;
					side.HostSideVectors = new LayoutVectorsS( hostFaceM.FaceVectors.LeftToRight, hostFaceM.FaceVectors.BottomToTop, hostFaceM.FaceVectors.Normal );
					side.AppliedSettings = panel.AppliedSettings;
					side.HostGuid = hostFaceM.ParentHostM.Guid;
					side.Guid = hostFaceM.Guid;
					side.Layer = hostFaceM.Layer;
					HostSides.Add( side );
				}

				if( side != null )
				{
					// With replace, any panel with the same GUID is removed and this one is
					// appended, and SplitBy is always updated. Without it, both happen only for a
					// new GUID. For example, re-adding panel A with replace false leaves the side
					// and its SplitBy unchanged.
					if( replace )
					{
						side.MainPanels.RemoveAll( sp => sp.GUID == panel.GUID );
						side.SplitBy = splitType;
						side.MainPanels.Add( panel );
					}
					else
					{
						if( side.MainPanels.Any( sp => sp.GUID == panel.GUID )
						is false )
						{
							side.SplitBy = splitType;
							side.MainPanels.Add( panel );
						}
					}
				}
			}
			catch { }
		}

		public void FillLayoutCurves( Document doc, List<LayoutCurve> allCurves )
		{
			if( CollectionUtils.IsNullOrEmptyIList( HostSides ) is false )
			{
				List<string> noCurvesSideGuids = new List<string>();
				foreach( var side in HostSides )
				{
					if( side != null && CollectionUtils.IsNullOrEmptyIList( side.MainPanels ) is false )
					{
						foreach( var mP in side.MainPanels )
						{
							mP.FillLayoutCurves( doc );
							mP.SidePanels.ForEach( x => x.FillLayoutCurves( doc ) );
							if( CollectionUtils.IsNullOrEmptyIList( allCurves ) is false )
							{
								// A curve goes to every panel whose GUID appears in its guid
								// lists, so a curve listing two main panels is added to both.
								mP.AddExternalLayoutCurves(
									allCurves?.FindAll( x => x.MainPanelGuids.Any( mpguid => mpguid == mP.GUID ) ) );

								mP.SidePanels.ForEach( x => x.AddExternalLayoutCurves(
									allCurves?.FindAll( c => c.SidePanelGuids.Any( spguid => spguid == x.GUID ) ) ) );
							}
						}
						try
						{
							// All() is true on an empty list, so a side with no curves at all
							// counts as having no valid curves.
							bool noCurves = side.AllPanelCurves.All( lc => lc.IsValid() is false );
							bool hasAnyPanel = side.ContainsAnyCreatedPanel( doc );

							// A side is dropped only when both conditions hold; a side with a
							// created panel is kept even without valid curves.
							if( noCurves && hasAnyPanel is false ) { noCurvesSideGuids.Add( side.Guid ); }
						} catch { }

					}
				}
				// bodge. may be heavy but solves issue with the keeping old settings for 
				// host sides that is splitted and has no main panels
				try
				{
					if( CollectionUtils.IsNullOrEmptyIList( noCurvesSideGuids ) is false )
					{
						HostSides.RemoveAll( x => noCurvesSideGuids.Any( hostSideGuid => x.Guid == hostSideGuid ) );
						// The remaining sides are also cleaned of curves tied to the dropped side
						// guids.
						HostSides.ForEach( x => noCurvesSideGuids.ForEach( hostSideGuid => x.CleanAllLayoutCurvesFromHostSideGuid( hostSideGuid ) ) );
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// Searches only each side's own SidePanels list and returns the first match; returns null
		/// for a blank guid or when there are no sides.
		/// </summary>
		public SidePanel FindPanel( string guid )
		{
			SidePanel panel = null;
			if(	string.IsNullOrWhiteSpace( guid ) is false
				&& CollectionUtils.IsNullOrEmptyIList( HostSides )	is false )
			{
				foreach( var side in HostSides )
				{
					if( side != null && CollectionUtils.IsNullOrEmptyIList( side.SidePanels ) is false )
					{
						panel = side.SidePanels.Find( x => x.GUID == guid );
						if( panel != null ) { break; }
					}
				}
			}
			return panel;
		}

		public HostSide FindHostSide( string guid )
		{
			if( string.IsNullOrWhiteSpace( guid ) is false
				&& CollectionUtils.IsNullOrEmptyIList( HostSides ) is false )
			{
				return HostSides.Find( s => s.Guid == guid );
			}
			else return null;
		}

		/// <summary>
		/// Returns null for a null face or when there are no sides, and also when the search
		/// throws.
		/// </summary>
		public HostSide FindHostSide( HostFaceM faceModel )
		{
			try
			{
				return faceModel != null && CollectionUtils.IsNullOrEmptyIList( HostSides ) is false
					? HostSides.Find( s => s.Guid == faceModel.Guid )
					: null;
			}
			catch { }
			return null;
		}

		/// <summary>
		/// Same search as FindPanel, over each side's MainPanels list.
		/// </summary>
		public MainPanel FindMainPanel( string guid )
		{
			MainPanel panel = null;
			if( string.IsNullOrWhiteSpace( guid ) is false
				&& CollectionUtils.IsNullOrEmptyIList( HostSides ) is false )
			{
				foreach( var side in HostSides )
				{
					if( side != null && CollectionUtils.IsNullOrEmptyIList( side.MainPanels ) is false )
					{
						panel = side.MainPanels.Find( x => x.GUID == guid );
						if( panel != null ) { break; }
					}
				}
			}
			return panel;
		}

		internal void RemoveCurvesInAllByUID( string uid )
		{
			RemoveCurvesInAllByUIDs( new List<string>() { uid } );
		}

		/// <summary>
		/// Each side removes the listed uids itself; a null or empty list, or no sides, does
		/// nothing.
		/// </summary>
		internal void RemoveCurvesInAllByUIDs( List<string> uids )
		{
			if(	CollectionUtils.IsNullOrEmptyIList( uids ) is false
				&& CollectionUtils.IsNullOrEmptyIList( HostSides ) is false )
			{
				foreach( var hsd in HostSides )
				{
					hsd.RemoveCurvesInAllByUIDs( uids );
				}
			}
		}
	}
}
