/*
 * Builds a model of one Revit host element. HostM sorts the element's planar faces into top,
 * bottom and side lists and wraps each in a HostFaceM, which holds a frame of right and top
 * vectors and a profile on the face plane. HostM.Create sets the order: each face info gets the
 * link transform, then each face builds its frame and profile, then joined faces are collected,
 * and last a selected face may be turned toward a picked point. Openings come from the element
 * through ExtractInsertedOpeningElements, and HostFaceM.AnalyzeOpenings matches them against the
 * inner loops of the face profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using Autodesk.Revit.DB.Structure;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.DataClasses;
using BelveTra.ElementExtentions;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SystemOpeningUtils;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.HostModel
{
	/// <summary>
	/// Wraps one FaceInfo with its layer, frame and profile; the frame must exist before the
	/// profile, because InitFaceProfile reads _faceVectors.
	/// </summary>
	public class HostFaceM
	{
        private string _guid;
		private LayerType _layer = LayerType.None;
        private HostM _parentHostM;
        private FaceInfo _faceI;
        private FrameVectorBase _faceVectors;
        private ProfileByVectors _hostFaceProfileByVectors;
        
        public string Guid { get => _guid; set => _guid = value; }
		public LayerType Layer { get => _layer; set => _layer = value; }
        public HostM ParentHostM { get => _parentHostM; set => _parentHostM = value; }
        public FaceInfo FaceI { get => _faceI; set => _faceI = value; }
        public FrameVectorBase FaceVectors { get => _faceVectors; set => _faceVectors = value; }
        public List<HostOpening> Openings = new List<HostOpening>();

        public List<HostOpening> WindowsOpenigsOpenings { get; set; } = new List<HostOpening>();
        public List<HostOpening> SystemOpenigsOpenings { get; set; } = new List<HostOpening>();

        public HostFaceM(HostM parent, FaceInfo faceI)
        {
            _parentHostM = parent;
            _faceI = faceI;
            // The face takes its Guid from the stable representation GUID, while
            // HostM.GetLayerTypeOfFace matches faces on FaceInfo.GUID.
            _guid = faceI.StableReprezentationGuid;
        }

        public HostFaceM(HostM parent, LayerType layer, FaceInfo faceI)
            : this(parent, faceI)
        {
            _layer = layer;
        }

        public Transform AppliedTransform
		{
			get
			{
				if (_hostFaceProfileByVectors != null)
					return _hostFaceProfileByVectors.AppliedTransform;
                return null;
            }
        }

        public ProfileByVectors HostFaceProfileByVectors { get => _hostFaceProfileByVectors; set => _hostFaceProfileByVectors = value; }

		public void InitFaceVectorsAndProfile()
		{
			InitFaceVectors();
			InitFaceProfile();
		}

		public void InitFaceProfile()
		{
			// The contour plane passes through the face center and uses the frame normal, so a
			// null _faceVectors throws here.
			Plane planeOfContour = PlaneUtils.NewPlane(_faceVectors.Normal, FaceUtils.GetFaceCenter(_faceI.F));
			_hostFaceProfileByVectors = ProfileByVectorsAnalyzer.GetProfileByVectors(_faceI.EdgesAllAsCurves, planeOfContour, _faceVectors.GetPV(planeOfContour.Normal), true, null);
			if (_hostFaceProfileByVectors != null)
			{
				ProfileByVectorsAnalyzer.MakeCurvesGoToRightAndTop(_hostFaceProfileByVectors);
                // With a link transform set, the frame and the profile are moved together, and the
                // plane is rebuilt from the transformed face center so it matches the moved
                // curves.
                if (_faceI.TLinked != null && _faceI.TLinked != Transform.Identity)
                {
                    _faceVectors.ApplyTransform(_faceI.TLinked);
                    _hostFaceProfileByVectors.ApplyTransform(_faceI.TLinked);
                    _hostFaceProfileByVectors.P = PlaneUtils.NewPlane(_faceVectors.Normal, FaceUtils.GetFaceCenter(_faceI.F, _faceI.TLinked));
                }
            }
		}


	
        public void InitFaceVectors()
		{
            XYZ right = null;
            XYZ top = null;
			// Only an element whose runtime type is exactly Floor gets the edge-based frame. Every
			// other host takes the planar face's own X and Y vectors, which throws if the face is
			// not a PlanarFace.
			if ((ParentHostM.HostElement).GetType() == typeof(Floor))
				GetVectorsByEdgeWithSmallestAngleToHorizont(_faceI, out right, out top);
			else
			{
				right = (_faceI.F as PlanarFace).XVector;
				top = (_faceI.F as PlanarFace).YVector;
			}
			_faceVectors = FrameVectorBase.Create(_faceI.N, right, top);
		}

        
		/// <summary>
		/// Picks the frame by face orientation. A face whose normal is not vertical takes its axes
		/// from the face plane and the Z axis. A horizontal face uses the slope arrow when one is
		/// given, and otherwise falls back to InitFaceVectorsAndProfile. Every branch rebuilds the
		/// profile.
		/// </summary>
		public void InitProfileAndFaceVectorsByFaceSlope(XYZ slopeDirection)
        {
			if (!VectorUtils.IsVertical(_faceI.N))
			{
				XYZ right = null;
				XYZ top = null;
				FaceInfo.DefineSlopeAndRightDirectionVectorsByFacePlaneAndBasisZ(_faceI, _faceI.P, out right, out top);
				// The two out values are passed to Create in the reverse of the order they are
				// returned.
				_faceVectors = FrameVectorBase.Create(_faceI.N, top, right);
				InitFaceProfile();
			}
			else if (VectorUtils.IsVertical(_faceI.N) && slopeDirection != null)
			{
				XYZ vSlopeDir = null;
				FaceInfo.DefineRightDirectionVectorByFacePlaneAndSlopeDirection(_faceI, _faceI.P, slopeDirection, out vSlopeDir);
				_faceVectors = FrameVectorBase.Create(_faceI.N, vSlopeDir, slopeDirection);
				InitFaceProfile();
			}else InitFaceVectorsAndProfile();
        }


		/// <summary>
		/// Turns the frame of an already profiled face so its first axis runs along the straight
		/// contour edge nearest the point and its second axis crosses the face between that edge
		/// and the point. Nothing changes if the nearest curve is not a Line.
		/// </summary>
		public void InitFaceVectorsByNearestProfileCurveToPoint(XYZ point)
		{
			var curve = CurveUtils.GetNearestCurveToPoint(point, _hostFaceProfileByVectors.ContourLoop);
			if(curve != null && curve is Line)
			{
				var dir = VectorUtils.GetVectorOfCurveByToPositiveDirection(curve);
				var line = LineUtils.MakeLineUnbound(curve as Line);
				var projPoint = Geometry.ProjectionUtils.GetPointProjectedWith90Deg(line, point);
				XYZ top = null;
				// A point lying on the edge gives no offset to take a direction from. Instead a
				// plane normal to the edge is cut against the other contour lines, and the first
				// cut whose segment stays inside the face gives the direction. Example: point
				// (2,0,0) on edge (0,0,0)-(5,0,0) of a 5×3 rectangle; the plane x=2 meets the far
				// edge at (2,3,0).
				if (DoubleUtilities.IsDoublesEqual(PointUtils.GetDistance(projPoint, point, 0d), 0d))
				{
					var line2 = curve as Line;
					var plane = PlaneUtils.NewPlane(line2.Direction, projPoint);
					foreach(Line item in _hostFaceProfileByVectors.ContourLoop)
					{
						if(!LineUtils.AreLinesEqual(item, line2))
						{
							var ip = IntersectionUtils.LinePlaneIntersectionRealNotProjection(plane, item);
							if(ip != null)
							{
								var ipLine = LineUtils.NewLineBound(projPoint, ip);
								var setComparison = FaceI.F.Intersect(ipLine);
								if (setComparison == SetComparisonResult.Subset)
								{
									top = VectorUtils.GetVector(point, ip);
									break;
								}
							}
						}
					}
				}
				else top = VectorUtils.GetVector(projPoint, point);
				if(dir != null && top != null)
				{
					// Both axes come from the transformed profile, and InitFaceProfile applies the
					// link transform to the new frame. Mapping them back through the inverse first
					// keeps them from being transformed twice.
					if (_faceI.TLinked != null && _faceI.TLinked != Transform.Identity)
					{
						dir = _faceI.TLinked.Inverse.OfVector(dir);
						top = _faceI.TLinked.Inverse.OfVector(top);
					}
					_faceVectors = FrameVectorBase.Create(_faceI.N, dir, top);
					InitFaceProfile();
				}
			}
		}
       
		/// <summary>
		/// Floor frame: the first axis is the edge chord nearest to horizontal, and the second lies
		/// in the face at right angles to it. A face with no edges leaves a null line and throws.
		/// </summary>
		private void GetVectorsByEdgeWithSmallestAngleToHorizont(FaceInfo faceInfo, out XYZ xVector, out XYZ yVector)
		{
			var fCurves = FaceUtils.GetEdgesAsCurves(faceInfo.F).ToList();
			var edgeLineWithSmallestAngleToHorizont = GetEdgeLineWithSmallestAngleToHorizont(fCurves);
			xVector = edgeLineWithSmallestAngleToHorizont.Direction;
			yVector = GetPerpendicularVectorToFaceEdgeLine(faceInfo.P, edgeLineWithSmallestAngleToHorizont);
		}

		private Line GetEdgeLineWithSmallestAngleToHorizont(List<Curve> faceCurves)
		{
			Line result = null;
			double minAngle = Double.MinValue;
			foreach (var faceCurve in faceCurves)
			{
				// Each edge is replaced by the straight chord between its end points, so a curved
				// edge is judged by its chord.
				var edgeLine = LineUtils.NewLineBound(CurveUtils.GetEndPoint(faceCurve, 0), CurveUtils.GetEndPoint(faceCurve, 1));
				var a = AngleUtils.GetAngleWithHorizontalPlain(edgeLine);
				// The first edge seeds the minimum, so Double.MinValue is never compared, and on a
				// tie the earlier edge stays.
				if (result == null)
				{
					result = edgeLine;
					minAngle = a;
				}
				else
				{
					if (minAngle > a)
					{
						minAngle = a;
						result = edgeLine;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The cross product lies in the face and is perpendicular to the edge; it is negated only
		/// when its Z is negative. Example: normal (0,0,1) with edge (1,0,0) gives (0,1,0), which
		/// is kept as is.
		/// </summary>
		public static XYZ GetPerpendicularVectorToFaceEdgeLine(Plane facePlane, Line edgeLine)
		{
			XYZ result = null;
			var cross = facePlane.Normal.CrossProduct(edgeLine.Direction);
			if (cross.Z < 0)
				result = cross.Negate();
			else result = cross;
			return result;
		}

		/// <summary>
		/// Makes one HostOpening per closed inner loop of the profile. The first given opening
		/// whose center line passes through the plane inside the loop is copied and takes the
		/// loop's curves. A loop that no opening matches becomes a System opening. Results are
		/// appended to Openings.
		/// </summary>
		public void AnalyzeOpenings(List<HostOpening> hostOpenings)
        {
			try
			{
			// Work happens only when the profile has closed loops; with no hostOpenings, every
			// loop becomes a System opening.
			if(!CollectionUtils.IsNullOrEmptyIList(hostOpenings) || (this._hostFaceProfileByVectors != null && !CollectionUtils.IsNullOrEmptyIList(_hostFaceProfileByVectors.ClosedLoopsOfFace)))
				{
					if (this._hostFaceProfileByVectors != null && !CollectionUtils.IsNullOrEmptyIList(_hostFaceProfileByVectors.ClosedLoopsOfFace))
					{
						foreach (var item in _hostFaceProfileByVectors.ClosedLoopsOfFace)
						{
							HostOpening op = null;
							if (!CollectionUtils.IsNullOrEmptyIList(hostOpenings))
							{
								foreach (var hostOp in hostOpenings)
								{
									try
									{
										// An unbound line through the middle of the opening's
										// outline, along its orientation, is cut with the profile
										// plane. A failure on one opening is swallowed and the
										// next one is tried.
										var profileLineMiddle = LineUtils.NewLineUnbound(hostOp.GetMiddlePointOfOutline(), hostOp.Orientation);
										var ip = IntersectionUtils.CurvePlaneIntersection(profileLineMiddle, _hostFaceProfileByVectors.P, true);
										if (ip != null)
										{
											if (item.Item2.IsPointInPolygon(ip))
											{
												op = new HostOpening(hostOp);
												op.AppliedTransform = hostOp.AppliedTransform;
												op.ProfileCurves = item.Item1.Profile;
												break;
											}
										}
									}
									catch { }
								}
							}
							if (op == null)
							{
                                op = new HostOpening(this.FaceVectors.Normal, item.Item1.Profile, InsertCategory.System);
								op.AppliedTransform = this.AppliedTransform;
							}
							if (op != null)
								Openings.Add(op);
						}
					}
				}
			}
			catch { }
		}
		#region SETTERS


		 /// <summary>
		 /// Copies the frame onto the FaceInfo so code holding only the FaceInfo sees it; call it
		 /// after the frame is built.
		 /// </summary>
		 public void SetFaceVectors()
        {
            _faceI.FaceVectors = _faceVectors;
        }

        #endregion
    }



    public class HostM
    {
        private int _id = -1;
        private string _guid;
		private DocumentContainer _docH;
		private LayerType _layer = LayerType.Top;
		private HostObject _hostElement;

		private HostFaceM _selectedFace;






		public int Id { get => _id; set => _id = value; }
        public string Guid { get => _guid; set => _guid = value; }
		public DocumentContainer DocH { get => _docH; set => _docH = value; }
		public HostObject HostElement
		{
			get => _hostElement; 
			// Assigning a non-null element also sets Id and Guid from its element id and UniqueId.
			set
			{
				_hostElement = value;
				try
				{
					if (_hostElement != null)
					{
						this.Id = _hostElement.Id.IntegerValue;
						this.Guid = _hostElement.UniqueId;
					}
				}
				catch { }
			}
		}

		


		public LayerType Layer { get => _layer; set => _layer = value; }

		/// <summary>
		/// Returns the faces that contain the curve as an edge or lie on it; returns null if the
		/// lookup throws.
		/// </summary>
		internal List<HostFaceM> FindFacesByEdgeCurveInFace(Curve c)
        {
			try
			{
                return HostAllFaces.FindAll(x => x.FaceI.ContainsEdgeCurve(c) || x.FaceI.IsOnAyEdgeCurve(c));
			}
			catch { }
            return null;
        }

       
		
		public HostFaceM SelectedFace { get => _selectedFace; set => _selectedFace = value; }


		private List<HostFaceM> _topFaces = new List<HostFaceM>();
		public List<HostFaceM> TopFaces { get => _topFaces; set => _topFaces = value; }

		private List<HostFaceM> _bottomFaces = new List<HostFaceM>();
		public List<HostFaceM> BottomFaces { get => _bottomFaces; set => _bottomFaces = value; }

		private List<HostFaceM> _sideFaces = new List<HostFaceM>();
		public List<HostFaceM> SideFaces { get => _sideFaces; set => _sideFaces = value; }

		public Transform TLinked { get; set; }
		public XYZ SlopeArrowCurveDir { get; set; }

		/// <summary>
		/// Builds a new list on each read, with top faces first, then bottom, then side, so adding
		/// to the result does not change the host. Lists set to null are skipped.
		/// </summary>
		public List<HostFaceM> HostAllFaces
		{
			get
			{
				List<HostFaceM> result = new List<HostFaceM>();
				if (!CollectionUtils.IsNullOrEmptyIList(_topFaces))
					result.AddRange(_topFaces);
				if (!CollectionUtils.IsNullOrEmptyIList(_bottomFaces))
					result.AddRange(_bottomFaces);
				if (!CollectionUtils.IsNullOrEmptyIList(_sideFaces))
					result.AddRange(_sideFaces);
				return result;
			}
		}

		public List<HostOpening> Openings = new List<HostOpening>();

        public HostM()
        {
        }

        /// <summary>
        /// Returns null if the document container, its current project document or the host is
        /// missing. An exception after the HostM is created is swallowed and the partly filled
        /// object is returned.
        /// </summary>
        public static HostM Create(DocumentContainer docH, HostObject host, FaceInfo pf, Transform tLinked = null, bool initSelectedFaceVectorsByNearestEdgeIfHorizontal = true)
        {
			HostM hostM = null;
			try
			{
				if (docH != null && docH.CurrentProjectDocument != null && host != null)
				{
					var topFaces = FaceInfo.GetPlanarFacesInfo(host, LayerType.Top);
					var bottomFaces = FaceInfo.GetPlanarFacesInfo(host, LayerType.Bottom);
					var sideFaces = FaceInfo.GetPlanarFacesInfo(host, LayerType.Side);
					hostM = new HostM();
                    hostM.TLinked = tLinked;
					hostM.SlopeArrowCurveDir = RoofUtilities.GetSlopeArrowDirection(host as RoofBase);
					hostM.DocH = docH;
					hostM.HostElement = host;

						if (!CollectionUtils.IsNullOrEmptyIList(topFaces))
						{
							hostM.TopFaces = new List<HostFaceM>();
							// Each FaceInfo gets the link transform before its HostFaceM builds a
							// profile, because InitFaceProfile reads TLinked. Bottom and side
							// faces follow the same steps.
							topFaces.ForEach(x => x.TLinked = tLinked);
							topFaces.ForEach(x => hostM.TopFaces.Add(new HostFaceM(hostM, LayerType.Top, x)));
							hostM.TopFaces.ForEach(x => x.InitProfileAndFaceVectorsByFaceSlope(hostM.SlopeArrowCurveDir));
						}
						if (!CollectionUtils.IsNullOrEmptyIList(bottomFaces))
						{
							hostM.BottomFaces = new List<HostFaceM>();
							bottomFaces.ForEach(x => x.TLinked = tLinked);
							bottomFaces.ForEach(x => hostM.BottomFaces.Add(new HostFaceM(hostM, LayerType.Bottom, x)));
							hostM.BottomFaces.ForEach(x => x.InitProfileAndFaceVectorsByFaceSlope(hostM.SlopeArrowCurveDir));
						}
						if (!CollectionUtils.IsNullOrEmptyIList(sideFaces))
						{
							hostM.SideFaces = new List<HostFaceM>();

							sideFaces.ForEach(x => x.TLinked = tLinked);
							sideFaces.ForEach(x => hostM.SideFaces.Add(new HostFaceM(hostM, LayerType.Side, x)));
							hostM.SideFaces.ForEach(x => x.InitProfileAndFaceVectorsByFaceSlope(hostM.SlopeArrowCurveDir));
						}

					
					// Joined faces are gathered across all layers at once, so a top face can
					// record a side face it touches.
					JoinedFacesInfo.CollectJoinedFaces(hostM.HostAllFaces.Select(x => x.FaceI).ToList());
                    
                    if(pf != null)
                    {
						hostM.SelectedFace = hostM.HostAllFaces.Find(x => x.FaceI.F.Equals(pf.F) || x.FaceI.StableReprezentationGuid == pf.StableReprezentationGuid);
						try
						{
							// Only applies when the flag is true and the selected face is
							// horizontal. A null SelectedFace throws here and is swallowed.
							if (initSelectedFaceVectorsByNearestEdgeIfHorizontal && pf.R != null && pf.R.GlobalPoint != null && VectorUtils.IsVertical(hostM.SelectedFace.FaceVectors.Normal))
								hostM.SelectedFace.InitFaceVectorsByNearestProfileCurveToPoint(pf.R.GlobalPoint);
						}
						catch { }
					}
				}
			}
			catch
			{
			}
			return hostM;
        }



        /// <summary>
        /// Adds the hosted system openings to the inserted elements, skipping any UniqueId already
        /// listed. One HostOpening is appended for each element that CreateOpening accepts, using
        /// the given transform rather than TLinked. Any failure silently stops the rest.
        /// </summary>
        public void ExtractInsertedOpeningElements(Transform tLinked)
        {
            try
			{
                var hostInsertElements = HostObjectUtilities.GetHostOpenings(HostElement);
                var systemOpenings = SystemOpeningUtilities.GetHostedSystemOpenings(HostElement, ElementInfoCS.GetHostElement);
                if(!CollectionUtils.IsNullOrEmptyIList(systemOpenings))
                {
                    if(hostInsertElements == null)
                        hostInsertElements = new List<Element>();
                    foreach(var item in systemOpenings)
                        if (hostInsertElements.All(x => x.UniqueId != item.UniqueId))
                            hostInsertElements.Add(item);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(hostInsertElements))
				{
					foreach (var item in hostInsertElements)
					{
						var opening = HostOpening.CreateOpening(item);
						if (opening != null)
						{
                            if (tLinked != null)
                                opening.ApplyTransform(tLinked);
						    Openings.Add(opening);
						}

					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Searches bottom, then top, then side faces by FaceInfo.GUID, and the first list that
		/// holds the face decides. Returns None for null input, no match or an error.
		/// </summary>
		public LayerType GetLayerTypeOfFace(FaceInfo fI)
        {
			try
			{
				if(fI != null)
				{
                if (!CollectionUtils.IsNullOrEmptyIList(_bottomFaces) && _bottomFaces.Any(bF => bF.FaceI.GUID == fI.GUID))
					return LayerType.Bottom;
				if (!CollectionUtils.IsNullOrEmptyIList(_topFaces) && _topFaces.Any(bF => bF.FaceI.GUID == fI.GUID))
					return LayerType.Top;
				if (!CollectionUtils.IsNullOrEmptyIList(_sideFaces) && _sideFaces.Any(bF => bF.FaceI.GUID == fI.GUID))
					return LayerType.Side;
				}
			}
			catch { }
            return LayerType.None;
        }

        #region helper
        /// <summary>
        /// Every layer other than Top, including Side and None, returns the bottom faces.
        /// </summary>
        public IList<HostFaceM> GetFacesByLayer()
        {

            if(Layer == LayerType.Top)
            {
                return TopFaces;
            }
            else
            {
                return BottomFaces;
            }
        }

        /// <summary>
        /// With fewer than two top faces, it returns the first top face or null without checking
        /// contact. Otherwise the first top face that shares or lies on an edge of sideFace is
        /// returned, or null.
        /// </summary>
        public HostFaceM GetFirstTopFaceConnectedToFace(HostFaceM sideFace)
        {
            if(TopFaces.Count < 2)
                return TopFaces.FirstOrDefault();
            if(sideFace != null)
            {
                foreach (var edge in sideFace.FaceI.EdgesAll)
                {
                    var edgeCurve = edge.AsCurve();
                    var topFISideEdge = TopFaces.FirstOrDefault(x => x.FaceI.ContainsEdgeCurve(edgeCurve) || x.FaceI.IsOnAyEdgeCurve(edgeCurve));
                    if (topFISideEdge != null) return topFISideEdge;
                }
            }
            return null;
        }
        #endregion
    }
}
