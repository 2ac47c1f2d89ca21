/*
 * Stores the configured framing type for a member: the stored type identity, section width and
 * depth, rotation flags, material class and end-extension flag. It is serialized with
 * XmlSerializer, while Revit objects and UI state are marked XmlIgnore. The GetFramingSymbol
 * overloads resolve the stored type and pass it to FramingSymbolUtils.GetOrCreateFamilyType with a
 * width/depth pair chosen by host kind, rotation and core-layer settings, then write the returned
 * type's UniqueId and names back into the stored identity. Static helpers orient placed
 * FamilyInstances. In wall frames they rotate about the location line and, if needed, a vertical
 * axis until FacingOrientation matches a target; elsewhere they write a cross-section rotation
 * angle. Branches depend on global host and tool state and on the static
 * RegenerateDocumentBeforeAfterRotate flag, which adds document regenerations around rotations.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.Frame;

using BelveTra.Geometry;
using BelveTra.Utilities;
using static BelveTra.ElementUtils.DocumentRefreshUtils;
using BelveTra.SplitExtentions;
using static BelveTra.ElementUtils.BeamUtils;
using static BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins.BeamEndExtendService;
using BelveTra.ElementUtils;
using static BelveTra.Geometry.VectorUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
	/// <summary>
	/// XmlInclude lets the serializer write and read RotatableConnectionBase objects wherever this
	/// base type is declared; public members without XmlIgnore are what gets persisted.
	/// </summary>
	[XmlInclude(typeof(RotatableConnectionBase))]
	public class CommonTypeInfoBase
    {
		/// <summary>
		/// for frame generation level and connections level
		/// </summary>
		public static bool RegenerateDocumentBeforeAfterRotate = false;
		#region === Depends on frame === 

		/// <summary>
		/// Excluded from XML, so after deserialization it is null until a caller assigns it;
		/// nothing in this class reads it.
		/// </summary>
		[XmlIgnore]
		public Document Doc { get; set; }
		#endregion ===================

		/// <summary>
		/// Serialized flag applied to placed members by SetExtendedEnds and used as the initial
		/// value of the parameter built by CreateExtendEndsParameter.
		/// </summary>
		public bool ExtendEnds { get; set; }
	
		/// <summary>
		/// Re-resolves TypeUID in the document and, on success, refreshes the family and type names
		/// from the project so renamed types are picked up. When OriginallyNotFoundInProject is
		/// set, the first successful call snapshots the current identity in FirstAutoSet. Any later
		/// call whose identity differs from that snapshot stores a new FixedByUserSelection,
		/// replacing an earlier one. Returns null when the lookup finds no FamilySymbol or anything
		/// throws.
		/// </summary>
		public FamilySymbol UpdateTypeInfo(Document doc)
		{
			try
			{
				var element = CollectorUtils.GetElement(doc, TypeUID) as FamilySymbol;
				if(element != null)
				{
					TypeUID = element.UniqueId;
					TypeFamilyName = element.Family.Name;
					TypeName = element.Name;

					if (OriginallyNotFoundInProject != null)
					{
						if(FirstAutoSet == null)
						{
							FirstAutoSet = new OriginalTypeInfoNotFoundInCurrentProject(this);
						}
						else
                        {
							// Equality is checked against the first auto-set snapshot only, so
							// returning to that type after a change does not clear an existing
							// FixedByUserSelection.
							if (!FirstAutoSet.IsEqaulTo(this))
							{
								FixedByUserSelection = new OriginalTypeInfoNotFoundInCurrentProject(this);
							}
						}
					}
				}

				return element;
			}
			catch { }

			return null;
		}

		/// <summary>
		/// Runtime-only flag, excluded from XML and not assigned in this class.
		/// </summary>
		[XmlIgnore]
		public bool IsTypeFoundInCurrentProject = false;

		private bool _isVisible = true;
		[XmlIgnore]
		public bool IsVisible 
		{
			get { return _isVisible; }
			// While GLOBAL_SETTINGS.OPEN_ALL_TREE is on, assignments of false are dropped so the
			// item stays visible; assigning true always takes effect.
			set 
			{ 
				if (GLOBAL_SETTINGS.OPEN_ALL_TREE && !value) { }
				else
				{
                    _isVisible = value;
                }
			}
		}

		/// <summary>
		/// Revit UniqueId of the chosen FamilySymbol, stored beside its family and type names; all
		/// three are rewritten together whenever UpdateTypeInfo or GetFramingSymbol resolves a
		/// symbol.
		/// </summary>
		public string TypeUID { get; set; } = "";

		public string TypeName { get; set; } = "";

		public string TypeFamilyName { get; set; } = "";

		/// <summary>
		/// Rotate90 decides, together with the host kind, whether GetFramingSymbol swaps the
		/// section dimensions and which rotation the brace helpers apply; Rotate180 is the default
		/// half-turn flag used by RotateBeamRevit, RotateBeams and RotateBeamByParameterBrace.
		/// </summary>
		public bool Rotate90 { get; set; } = true;
		public bool Rotate180 { get; set; } = false;

		/// <summary>
		/// Section dimensions passed to GetOrCreateFamilyType, in the order Width then Depth unless
		/// GetFramingSymbol swaps them or replaces one with the core layer width.
		/// </summary>
		public double Width { get; set; }

		public double Depth { get; set; }

		/// <summary>
		/// Runtime-only dimension modes, defaulting to ByElement and not read in this class.
		/// </summary>
		[XmlIgnore]
		public DimensionType WidthDimensionType { get; set; } = DimensionType.ByElement;

		[XmlIgnore]
		public DimensionType DepthDimensionType { get; set; } = DimensionType.ByElement;


		/// <summary>
		/// Stored as the integer value of StructuralMaterialType so it serializes as a number;
		/// GetStrMaterialType casts it back.
		/// </summary>
		public int MaterialClass { get; set; } = (int)StructuralMaterialType.Wood;

		/// <summary>
		/// When true and a core layer width is available, GetFramingSymbol uses that layer width in
		/// place of one section dimension.
		/// </summary>
		public bool UseCoreData { get; set; } = false;

		[XmlIgnore]
		public string GroupName { get; set; } = "CommonTypeInfoBase";

		/// <summary>
		/// Not serialized. UpdateTypeInfo fills FirstAutoSet and FixedByUserSelection only while
		/// OriginallyNotFoundInProject is non-null.
		/// </summary>
		[XmlIgnore]
		public OriginalTypeInfoNotFoundInCurrentProject OriginallyNotFoundInProject { get; set; }
		[XmlIgnore]
		public OriginalTypeInfoNotFoundInCurrentProject FixedByUserSelection { get; set; }
		[XmlIgnore]
		public OriginalTypeInfoNotFoundInCurrentProject FirstAutoSet { get; set; }

		/// <summary>
		/// Parameterless constructor, which XmlSerializer needs to create instances during
		/// deserialization.
		/// </summary>
		public CommonTypeInfoBase()
		{
		}

        /// <summary>
        /// Copies through CopyCommonTypeInfoBaseFields, so only state declared in this class is
        /// taken from the source, even when the source is a derived instance.
        /// </summary>
        public CommonTypeInfoBase(CommonTypeInfoBase from)
        {
			CopyCommonTypeInfoBaseFields(from);
        }

        /// <summary>
        /// widths are calculated depending on CommonTypeInfoBase.UseCoreData
        /// </summary>
        public FamilySymbol GetFramingSymbol(
				Document doc, 
				HostObjectProfileInLayer wallsProfile, 
				bool exchangeBwitHifRotate90 = false,
                bool checkForMin = false,
                FamilySymbol externalFs = null)
		{
			// Picks the section size for the stored type and asks FramingSymbolUtils for a
			// matching type; the symbol found by TypeUID is the template unless externalFs is
			// supplied. With UseCoreData and a profile, the current layer width replaces Depth, or
			// replaces Width when the pair is swapped, and the boolean pair passed after the sizes
			// marks with true the slot holding the layer width. Swapping happens only when
			// exchangeBwitHifRotate90 is set and either a wall frame has Rotate90 off or another
			// host has it on.
			try
			{
				var type = CollectorUtils.GetElement(doc, this.TypeUID) as FamilySymbol;
				if(externalFs != null)
                {
					type = externalFs;
                }
				if (UseCoreData && wallsProfile != null)
				{
					FamilySymbol fs = null;

					// Wall frames swap when Rotate90 is off, while the branch for other hosts
					// swaps when it is on, so the two host kinds read Rotate90 in opposite ways.
					if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
					{
						if(exchangeBwitHifRotate90)
                        {
							if (Rotate90)
							{
								fs = FramingSymbolUtils.GetOrCreateFamilyType(
										doc,
										type,
										Width,
										wallsProfile.GetCurrentLayerWidth(),
										false,
										true,
										checkForMin);
							}
							else
							{
								fs = FramingSymbolUtils.GetOrCreateFamilyType(
										doc,
										type,
										wallsProfile.GetCurrentLayerWidth(),
										Depth,
										true,
										false,
										checkForMin);
							}
						}
                        else
                        {
							fs = FramingSymbolUtils.GetOrCreateFamilyType(
									doc,
									type,
									Width,
									wallsProfile.GetCurrentLayerWidth(),
									false,
									true,
									checkForMin);
						}

					}
					else
					{
						if(exchangeBwitHifRotate90)
                        {
                            if (!Rotate90)
                            {
                                fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                        doc,
                                        type,
                                        Width,
                                        wallsProfile.GetCurrentLayerWidth(),
                                        false,
                                        true,
                                        checkForMin);
                            }
                            else
                            {
                                fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                        doc,
                                        type,
                                        wallsProfile.GetCurrentLayerWidth(),
                                        Depth,
                                        true,
                                        false,
                                        checkForMin);
                            }
                        }
                        else
                        {
							fs = FramingSymbolUtils.GetOrCreateFamilyType(
									doc,
									type,
									Width,
									wallsProfile.GetCurrentLayerWidth(),
									false,
									true,
									checkForMin);
						}
					}

					// Writing the returned type's identity back means later lookups by TypeUID
					// resolve that type rather than the template; if no type comes back, the
					// method falls through and returns null.
					if (fs != null)
					{
						TypeUID = fs.UniqueId;
						TypeFamilyName = fs.Family.Name;
						TypeName = fs.Name;
						return fs;
					}
				}
				else
				{
					FamilySymbol fs = null;

					// Example: Width 0.15 and Depth 0.3 on a wall frame with
					// exchangeBwitHifRotate90 on request 0.3 by 0.15 when Rotate90 is off, and
					// 0.15 by 0.3 when it is on; with exchange off the order is always Width then
					// Depth.
					if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
					{
						if(exchangeBwitHifRotate90)
                        {
							if (Rotate90)
							{
								fs = FramingSymbolUtils.GetOrCreateFamilyType(
									doc,
									type,
									Width,
									Depth,
									false,
									false,
									checkForMin);
							}
							else
							{
								fs = FramingSymbolUtils.GetOrCreateFamilyType(
									doc,
									type,
									Depth,
									Width,
									false,
									false,
									checkForMin);
							}
						}
						else
						{
							fs = FramingSymbolUtils.GetOrCreateFamilyType(
								doc,
								type,
								Width,
								Depth,
								false,
								false,
								checkForMin);
						}
					}
					else
					{
						if (exchangeBwitHifRotate90)
						{
							if (!Rotate90)
							{
								fs = FramingSymbolUtils.GetOrCreateFamilyType(
									doc,
									type,
									Width,
									Depth,
									false,
									false,
									checkForMin);
							}
							else
							{
								fs = FramingSymbolUtils.GetOrCreateFamilyType(
									doc,
									type,
									Depth,
									Width,
									false,
									false,
									checkForMin);
							}
						}
						else
						{
							fs = FramingSymbolUtils.GetOrCreateFamilyType(
								doc,
								type,
								Width,
								Depth,
								false,
								false,
								checkForMin);
						}
					}

					if (fs != null)
					{
						TypeUID = fs.UniqueId;
						TypeFamilyName = fs.Family.Name;
						TypeName = fs.Name;
						return fs;
					}
				}
			}
			catch { }

				return null;
		}

        public FamilySymbol GetFramingSymbol(
                Document doc,
                double currentLayerWidth,
                bool exchangeBwitHifRotate90 = false,
                bool checkForMin = false,
                FamilySymbol externalFs = null)
        {
            // Same selection as the profile-based overload, but the layer width is passed in
            // directly; a width within tolerance of zero counts as no core data, so plain Width
            // and Depth are used instead.
            try
            {
                var type = CollectorUtils.GetElement(doc, this.TypeUID) as FamilySymbol;
                if (externalFs != null)
                {
                    type = externalFs;
                }
                if (UseCoreData && !DoubleUtilities.IsDoublesEqual(currentLayerWidth, 0))
                {
                    FamilySymbol fs = null;

                    if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                    {
                        if (exchangeBwitHifRotate90)
                        {
                            if (Rotate90)
                            {
                                fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                        doc,
                                        type,
                                        Width,
                                        currentLayerWidth,
                                        false,
                                        true,
                                        checkForMin);
                            }
                            else
                            {
                                fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                        doc,
                                        type,
                                        currentLayerWidth,
                                        Depth,
                                        true,
                                        false,
                                        checkForMin);
                            }
                        }
                        else
                        {
                            fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                    doc,
                                    type,
                                    Width,
                                    currentLayerWidth,
                                    false,
                                    true,
                                    checkForMin);
                        }

                    }
                    else
                    {
                        if (exchangeBwitHifRotate90)
                        {
                            if (!Rotate90)
                            {
                                fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                        doc,
                                        type,
                                        Width,
                                        currentLayerWidth,
                                        false,
                                        true,
                                        checkForMin);
                            }
                            else
                            {
                                fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                        doc,
                                        type,
                                        currentLayerWidth,
                                        Depth,
                                        true,
                                        false,
                                        checkForMin);
                            }
                        }
                        else
                        {
                            fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                    doc,
                                    type,
                                    Width,
                                    currentLayerWidth,
                                    false,
                                    true,
                                    checkForMin);
                        }
                    }

                    if (fs != null)
                    {
                        TypeUID = fs.UniqueId;
                        TypeFamilyName = fs.Family.Name;
                        TypeName = fs.Name;
                        return fs;
                    }
                }
                else
                {
                    FamilySymbol fs = null;

                    if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                    {
                        if (exchangeBwitHifRotate90)
                        {
                            if (Rotate90)
                            {
                                fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                    doc,
                                    type,
                                    Width,
                                    Depth,
                                    false,
                                    false,
                                    checkForMin);
                            }
                            else
                            {
                                fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                    doc,
                                    type,
                                    Depth,
                                    Width,
                                    false,
                                    false,
                                    checkForMin);
                            }
                        }
                        else
                        {
                            fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                doc,
                                type,
                                Width,
                                Depth,
                                false,
                                false,
                                checkForMin);
                        }
                    }
                    else
                    {
                        // Other hosts mirror the wall rule: with exchange on, Rotate90 on gives
                        // Depth then Width, so the same 0.15 and 0.3 request 0.3 by 0.15.
                        if (exchangeBwitHifRotate90)
                        {
                            if (!Rotate90)
                            {
                                fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                doc,
                                type,
                                Width,
                                Depth,
                                false,
                                false,
                                checkForMin);
                            }
                            else
                            {
                                fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                    doc,
                                    type,
                                    Depth,
                                    Width,
                                    false,
                                    false,
                                    checkForMin);
                            }
                        }
                        else
                        {
                            fs = FramingSymbolUtils.GetOrCreateFamilyType(
                                doc,
                                type,
                                Width,
                                Depth,
                                false,
                                false,
                                checkForMin);
                        }
                    }

                    if (fs != null)
                    {
                        TypeUID = fs.UniqueId;
                        TypeFamilyName = fs.Family.Name;
                        TypeName = fs.Name;
                        return fs;
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Regular members get ExtendEnds on both ends through BeamEndExtendService; top and bottom
        /// plates get it in the "Butt End Join" parameter instead.
        /// </summary>
        public void SetExtendedEnds(Element element, bool isTopBottomPlate = false)
		{
			if(!isTopBottomPlate)
            {
				BeamEndExtendService.SetStartExtended(element, ExtendEnds);
				BeamEndExtendService.SetEndExtended(element, ExtendEnds);
			}
			else
            {
				FramingParameterUtils.SetParameterValue(element, "Butt End Join", ExtendEnds);
			}
		}

		/// <summary>
		/// Turns a stud-like member so its facing points along the frame's LeftToRight vector or
		/// its opposite. The choice depends on whether it is a top member and on whether its
		/// location-line vector points to the BottomToTop side.
		/// </summary>
		public static void RotateStudLikeElementToFaceOutsideOfFrame(
				FamilyInstance beam, bool top, XYZ vectorOfElementLocationLine, 
				BelveTra.GeometryAnalyzer.ValueObjects.FrameVectorBase fv,
				TotalFrame.CreateBeamSettings settings)
		{
			// The settings are cloned through XML so forcing RotateFacingLeftToRight for wood
			// walls below does not change the caller's object.
			TotalFrame.CreateBeamSettings usedSettings = ObjectCopier.CloneXML(settings);
			bool isVectorPointingToDown = BelveTra.Geometry.VectorUtils.IsVectorPointingToSide(vectorOfElementLocationLine, fv.BottomToTop, 0);
			bool normalConditionIsConditionCombination = !top && isVectorPointingToDown;
			if (GLOBAL_STATE.IsWoodTool())
			{
				normalConditionIsConditionCombination = !top && !isVectorPointingToDown;
				if (GLOBAL_STATE.IsWoodWall())
				{
					usedSettings.RotateFacingLeftToRight = true;
				}

			}
			// Normally the direction is inverted when top differs from the side test: a top member
			// with the test false, or a bottom member with it true. In the wood tool the bottom
			// case uses the negated test, so inversion happens exactly when the test is false,
			// whether the member is top or bottom.
			bool invertConditionCombination = (top && !isVectorPointingToDown) || normalConditionIsConditionCombination;
			if (invertConditionCombination)
			{
				RotateBeam(beam, fv.LeftToRight.Negate(), usedSettings);
			}
			else
			{
				RotateBeam(beam, fv.LeftToRight, usedSettings);
			}
		}

		/// <summary>
		/// Uses the configured Rotate180 as the half-turn flag.
		/// </summary>
		public void RotateBeamByParameterBrace(
				FamilyInstance beam, 
				bool braceDrawVectorIsEuqalToStartDirection,
				BelveTra.GeometryAnalyzer.ValueObjects.FrameVectorBase frameVectors,
                TotalFrame.CreateBeamSettings settings)
		{
			RotateBeamByParameterBrace(beam, braceDrawVectorIsEuqalToStartDirection, frameVectors,
					Rotate180, settings);
		}
		/// <summary>
		/// In wall frames with Rotate90, the member gets +90° when rotate180 equals
		/// braceDrawVectorIsEuqalToStartDirection and −90° otherwise. Without Rotate90 it is set to
		/// 0° and then to 180° when rotate180 is set. Other hosts build a target facing and apply
		/// it as a section rotation. A null beam does nothing, and any exception is swallowed.
		/// </summary>
		public void RotateBeamByParameterBrace(
				FamilyInstance beam,
				bool braceDrawVectorIsEuqalToStartDirection,
				BelveTra.GeometryAnalyzer.ValueObjects.FrameVectorBase frameVectors,
				bool rotate180,
                TotalFrame.CreateBeamSettings settings)
		{
			XYZ rightDirection = null;
			bool kostul = true;

			try
			{
				if (beam != null)
				{
					if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
					{
						if (Rotate90)
						{
							if (rotate180)
							{
								if (braceDrawVectorIsEuqalToStartDirection)
								{
									BeamCreator.Set90DegreeRotationForBeam(beam, settings, rightDirection);
								}
								else
								{
									BeamCreator.SetMinus90DegreeRotationForBeam(beam, settings);
								}
							}
							else
							{
								if (braceDrawVectorIsEuqalToStartDirection)
								{
									BeamCreator.SetMinus90DegreeRotationForBeam(beam, settings);
								}
								else
								{
									BeamCreator.Set90DegreeRotationForBeam(beam, settings, rightDirection);
								}
							}
						}
						else
						{
							BeamCreator.Set0DegreeRotationForBeam(beam, settings);
							// kostul is set true above, so this step runs whenever rotate180 is
							// set.
							if (kostul & rotate180)
							{
								BeamCreator.Set180DegreeRotationForBeam(beam, settings);
							}
						}
					}
					else
					{
						// Builds the target facing from the frame normal. BraceUtils may invert
						// the Rotate90 choice, rotate180 negates the normal, and Rotate90 turns it
						// into the in-plane perpendicular by crossing with the beam's location
						// vector. A brace drawn against the start direction negates the result.
						bool rotate90 = Rotate90;

						XYZ normal = frameVectors.Normal;

						if (BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceUtils.RotateBracesInFloorRoofSimmilarLogicAsWall())
						{
							rotate90 = !rotate90;
						}

						if (rotate180)
						{
							normal = normal.Negate();
						}

						if (rotate90)
						{
							normal = LocationUtils.GetVectorOfElementLocationCurve(beam).CrossProduct(normal);
						}

						if (!braceDrawVectorIsEuqalToStartDirection)
						{
							normal = normal.Negate();
						}


						RotateBeamByCustomSectionRotationAngle(beam, normal, settings);
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// For hosts other than floors the result is 180° or 0° from rotate180 alone. For floor
		/// frames it is −90° when rotate180 is set and +90° otherwise, and normalIsPlus90 swaps
		/// those two, so that flag matters only for floors.
		/// </summary>
		public static void RotateBeamByParameter(
				TotalFrame.CreateBeamSettings settings, 
				FamilyInstance beam, bool rotate180, bool normalIsPlus90 = false)
		{
			try
			{
				if (beam != null)
				{
					if(!normalIsPlus90)
                    {
						if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.FloorFrame)
						{
							if (rotate180)
							{
								BeamCreator.Set180DegreeRotationForBeam(beam, settings);
							}
							else
							{
								BeamCreator.Set0DegreeRotationForBeam(beam, settings);
							}
						}
						else
						{
							if (rotate180)
							{
								BeamCreator.SetMinus90DegreeRotationForBeam(beam, settings);
							}
							else
							{
								BeamCreator.Set90DegreeRotationForBeam(beam, settings);
							}
						}
                    }
                    else
                    {
						if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.FloorFrame)
						{
							if (rotate180)
							{
								BeamCreator.Set180DegreeRotationForBeam(beam, settings);
							}
							else
							{
								BeamCreator.Set0DegreeRotationForBeam(beam, settings);
							}
						}
						else
						{
							if (rotate180)
							{
								BeamCreator.Set90DegreeRotationForBeam(beam, settings);
							}
							else
							{
								BeamCreator.SetMinus90DegreeRotationForBeam(beam, settings);
							}
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Walls, as reported by GLOBAL_STATE.IsWall, get 180° or 0°; other hosts get −90° when
		/// rotate180 is set and +90° otherwise.
		/// </summary>
		public static void RotateBeamByParameterToRotate90Possition(
				TotalFrame.CreateBeamSettings settings, FamilyInstance beam, 
				bool rotate180, bool isCustomHeadrSill)
		{
			try
			{
				if (beam != null)
				{
					if (GLOBAL_STATE.IsWall())
					{
						if (rotate180)
						{
							BeamCreator.Set180DegreeRotationForBeam(beam, settings);
						}
						else
						{
							BeamCreator.Set0DegreeRotationForBeam(beam, settings);
						}
					}
					else
					{
						if (rotate180)
						{
							BeamCreator.SetMinus90DegreeRotationForBeam(beam, settings);
						}
						else
						{
							BeamCreator.Set90DegreeRotationForBeam(beam, settings);
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Each element is turned toward direction, reversed when the flip resolved from fb and
		/// Rotate180 is true. One try covers the whole loop, so an exception on any element leaves
		/// the following elements unrotated.
		/// </summary>
		public void RotateBeams(
				TotalFrame.CreateBeamSettings settings, 
				List<FamilyInstance> createdElements, XYZ direction, FramingBeam fb = null)
		{
			try
			{
				foreach (FamilyInstance fi in createdElements)
				{
					bool r180 = FlipStudService.CalculateFlipIfHasSettings(fb, Rotate180);
					RotateBeamRevit(settings, fi, direction, r180);
				}
			}
			catch { }
		}

		public void RotateBeamRevit(TotalFrame.CreateBeamSettings settings, FamilyInstance fi, XYZ direction)
		{
			RotateBeamRevit(settings, fi, direction, Rotate180);
		}

		/// <summary>
		/// fb, when given, may change rotate180 through FlipStudService; a true result reverses the
		/// target direction before RotateBeam runs.
		/// </summary>
		public static void RotateBeamRevit(
				TotalFrame.CreateBeamSettings settings, FamilyInstance fi, XYZ direction, bool rotate180 = false, FramingBeam fb = null)
		{
			XYZ dir = direction;

			rotate180 = FlipStudService.CalculateFlipIfHasSettings(fb, rotate180);

			if (rotate180)
			{
				dir = dir.Negate();
			}

			RotateBeam(fi, dir, settings);
		}

		/// <summary>
		/// Does nothing unless GLOBAL_SETTINGS.DBG_ROTATE_BEAMS is on and fi is non-null. Joins are
		/// disallowed before the rotation and allowed again afterwards.
		/// </summary>
		public static void RotateBeam(FamilyInstance fi, XYZ direction, TotalFrame.CreateBeamSettings settings)
		{

			if (GLOBAL_SETTINGS.DBG_ROTATE_BEAMS)
			{
				if (fi != null)
				{
					BeamCreator.DisallowJoinsRotate(fi);

					if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
					{
						if(RegenerateDocumentBeforeAfterRotate)
                        {
							fi.Document.RegenerateDocument();
						}

						// AngleOnPlaneTo measures the angle about the Z axis, from 0 to 2π, from
						// the facing to direction; the facing is reversed when
						// RotateFacingLeftToRight is off. Example: facing (1,0,0) and direction
						// (0,1,0) give π/2.
						double a = fi.FacingOrientation.AngleOnPlaneTo(direction, XYZ.BasisZ);

						if (!settings.RotateFacingLeftToRight)
						{
							a = fi.FacingOrientation.Negate().AngleOnPlaneTo(direction, XYZ.BasisZ);
						}

						// Angles up to 0.001 rad, or equal to 2π, count as already aligned. The
						// first turn is about the location line. The angle is then measured again,
						// and any remaining misalignment, as when the location line is not
						// vertical, is corrected by a turn about a vertical axis.
						if (a > 0.001 && !BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(a, 2 * Math.PI))
						{
							RotateByAngle(fi, a);

							a = fi.FacingOrientation.AngleOnPlaneTo(direction, XYZ.BasisZ);

							if (!settings.RotateFacingLeftToRight)
							{
								a = fi.FacingOrientation.Negate().AngleOnPlaneTo(direction, XYZ.BasisZ);
							}

							if (a > 0.001 && !BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(a, 2 * Math.PI))
							{
								RotateByAngleZAxis(fi, a);
							}
						}

						// Steel elements get an extra refresh after rotation.
						if (GLOBAL_STATE.IsSteelTool())
						{
							UtilsWallPlus.RefreshSteelElementRotate(fi);
						}
					}
					else
					{
						// Non-wall hosts are oriented through the cross-section rotation parameter
						// instead of moving the element.
						RotateBeamByCustomSectionRotationAngle(fi, direction, settings);
					}

					BeamCreator.AllowJoinsRotate(fi);
				}
			}
		}
		
		/// <summary>
		/// The vertical axis passes through the start point of the location curve, so that point
		/// stays in place.
		/// </summary>
		private static void RotateByAngleZAxis(FamilyInstance fi, double angle)
		{
			Line axis = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(fi), 0), XYZ.BasisZ);
			ElementTransformUtils.RotateElement(fi.Document, fi.Id, axis, angle);
			if (RegenerateDocumentBeforeAfterRotate)
			{
				fi.Document.RegenerateDocument();
			}
		}

		/// <summary>
		/// Turns the member a half turn about its location line. If the facing is unchanged
		/// afterwards, it also turns a half turn about a vertical axis through its start point.
		/// </summary>
		public static void RotateBeam180FromCurrentPosition(FamilyInstance fi)
		{
			XYZ facingBefore = fi.FacingOrientation;
			RotateByAngle(fi, Math.PI);

			if(GLOBAL_STATE.IsSteelTool())
			{
				UtilsWallPlus.RefreshSteelElementRotate(fi);
			}

			if (BelveTra.Geometry.VectorUtils.IsVectorsEqual(facingBefore, fi.FacingOrientation))
			{
				RotateByAngleZAxis(fi, Math.PI);

				if(GLOBAL_STATE.IsSteelTool())
				{
					UtilsWallPlus.RefreshSteelElementRotate(fi);
				}
			}
		}

		/// <summary>
		/// Rotates about the location curve taken as a Line; any exception is swallowed.
		/// </summary>
		private static void RotateByAngle(FamilyInstance fi, double angle)
		{
			try
			{
				Line axis = LocationUtils.GetLocationCurveCurve(fi) as Line;
				ElementTransformUtils.RotateElement(fi.Document, fi.Id, axis, angle);
				if (RegenerateDocumentBeforeAfterRotate)
				{
					fi.Document.RegenerateDocument();
				}
			}
			catch { }
		}

		/// <summary>
		/// Sets the section rotation so the facing points along direction, measuring the angle
		/// about the location-line vector; the facing is reversed when RotateFacingLeftToRight is
		/// off. With the static flag set, the document is regenerated first so FacingOrientation
		/// and the current rotation reflect earlier edits.
		/// </summary>
		public static void RotateBeamByCustomSectionRotationAngle(FamilyInstance fi, XYZ direction, TotalFrame.CreateBeamSettings settings)
		{
			try
			{
				if(RegenerateDocumentBeforeAfterRotate)
                {
					fi.Document.RegenerateDocument();
				}

				double angle;
				XYZ locationCurveLineVector = LocationUtils.GetVectorOfElementLocationLine(fi);
				angle = fi.FacingOrientation.AngleOnPlaneTo(direction, locationCurveLineVector);

				double rot = BeamCreator.GetSectionRotation(fi);
				if (!settings.RotateFacingLeftToRight)
				{
					angle = fi.FacingOrientation.Negate().AngleOnPlaneTo(direction, locationCurveLineVector);
				}
				// The existing section rotation is subtracted whichever facing is used, so the
				// stored value is absolute rather than an increment.
				angle -= rot;

                if (DoubleUtilities.IsDoublesEqual(angle, 0))
                {
                }
				else if (angle > 0)
				{
					// Positive differences are stored as their complement. Example: a measured 0.5
					// rad and a current rotation of 0.2 give 0.3, which is stored as 2π − 0.3 ≈
					// 5.98.
					angle = 2 * Math.PI - angle;
				}
				else if (angle < 0)
				{
					// Negative differences keep their size: a measured 0.1 with a rotation of 0.4
					// gives −0.3, which is stored as 0.3.
					angle %= (2 * Math.PI);
					angle = Math.Abs(angle);
				}

				// The final reduction keeps the result below 2π.
				angle %= (2 * Math.PI);

				// The value goes through BeamCreator and is also written directly into the
				// "Cross_Section Rotation" family parameter.
				BeamCreator.SetSectionRotationParameter(fi, angle, settings);

				//дополнительный контроль для некоторых параметров
				FramingParameterUtils.SetParameterValue(fi, "Cross_Section Rotation", 
					angle);

				if (RegenerateDocumentBeforeAfterRotate)
				{
					fi.Document.RegenerateDocument();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same calculation as RotateBeamByCustomSectionRotationAngle, but it always measures from
		/// the facing itself, ignoring RotateFacingLeftToRight, and does not write the
		/// "Cross_Section Rotation" parameter.
		/// </summary>
		public static void RotateBeamByCustomSectionRotationAngleHorizontalElement(
				FamilyInstance fi, XYZ direction, TotalFrame.CreateBeamSettings settings)
		{
			try
			{
				if(RegenerateDocumentBeforeAfterRotate)
                {
					fi.Document.RegenerateDocument();
				}

				double angle;
				XYZ locationCurveLineVector = LocationUtils.GetVectorOfElementLocationLine(fi);
				angle = fi.FacingOrientation.AngleOnPlaneTo(direction, locationCurveLineVector);

				double rot = BeamCreator.GetSectionRotation(fi);
				angle -= rot;

				// As in the general version, the existing rotation is always subtracted. Example:
				// a measured angle of 0.5 with a rotation of 0.2 gives 0.3, which is stored as 2π
				// − 0.3.
				if (angle > 0)
				{
					angle = 2 * Math.PI - angle;
				}
				else if (angle < 0)
				{
					angle %= (2 * Math.PI);
					angle = Math.Abs(angle);
				}

				angle %= (2 * Math.PI);

				// There is no near-zero case above. A tiny positive difference within the
				// IsDoublesEqual tolerance becomes almost 2π and is skipped here, while an exact
				// zero stays 0 and is written.
				if (!DoubleUtilities.IsDoublesEqual(angle, 2 * Math.PI))
				{
					BeamCreator.SetSectionRotationParameter(fi, angle, settings);

					if (RegenerateDocumentBeforeAfterRotate)
					{
						fi.Document.RegenerateDocument();
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Lowers the current section rotation by floorAngle and writes it back; for example, a
		/// rotation of 1.0 with floorAngle 0.25 becomes 0.75. No reduction to the 0–2π range is
		/// applied.
		/// </summary>
		public static void RotateBeamByCustomSectionRotationAngleHorizontalElementFloor(FamilyInstance fi, double floorAngle, BelveTra.Revit.FramingExtensions4D.Classes.Profile.FrameVectors fv, TotalFrame.CreateBeamSettings settings)
		{
			try
			{

				double angle = BeamCreator.GetSectionRotation(fi) - floorAngle;

				XYZ dirVectorOfLocation = LocationUtils.GetVectorOfElementLocationCurve(fi);

				BeamCreator.SetSectionRotationParameter(fi, angle, settings);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Like the floor version, but floorAngle changes sign when the location curve does not
		/// point to the LeftToRight side. A floorAngle of 0.25 then becomes −0.25, so a rotation of
		/// 1.0 becomes 1.25.
		/// </summary>
		public static void RotateBeamByCustomSectionRotationAngleHorizontalElementFloorBrace(FamilyInstance fi, double floorAngle, BelveTra.Revit.FramingExtensions4D.Classes.Profile.FrameVectors fv, TotalFrame.CreateBeamSettings settings)
		{
			try
			{
				if (!VectorUtils.IsVectorPointingToSide(LocationUtils.GetVectorOfElementLocationCurve(fi), fv.LeftToRight, 0))
				{
					floorAngle = -floorAngle;
				}

				double angle = BeamCreator.GetSectionRotation(fi) - floorAngle;

				XYZ dirVectorOfLocation = LocationUtils.GetVectorOfElementLocationCurve(fi);

				BeamCreator.SetSectionRotationParameter(fi, angle, settings);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Acts only on a flippable member whose facing is currently flipped. Without
		/// rotate180FacingLeftToRight the flip is always cleared; with it, the flip is cleared only
		/// when the facing is almost equal to rightDir. Joins are disallowed while flipping.
		/// </summary>
		internal static void FixFlip(FamilyInstance beam, XYZ rightDir, bool rotate180FacingLeftToRight)
		{
			try
			{
				if (beam != null && beam.CanFlipFacing && beam.FacingFlipped)
				{
					BeamCreator.DisallowJoinsRotate(beam);

					if (!rotate180FacingLeftToRight)
					{
						beam.flipFacing();
					}
					else
					{
						if (beam.FacingOrientation.IsAlmostEqualTo(rightDir))
						{
							beam.flipFacing();
						}
					}

					BeamCreator.AllowJoinsRotate(beam);
				}
			}
			catch { }
		}

		/// <summary>
		/// Clears an existing facing flip, without the join handling that FixFlip uses.
		/// </summary>
		public static void RemoveFacingFlip(FamilyInstance beam)
		{
			try
			{
				if (beam != null && beam.CanFlipFacing && beam.FacingFlipped)
				{
					beam.flipFacing();
				}
			}
			catch { }
		}

		/// <summary>
		/// Casts MaterialClass back to StructuralMaterialType.
		/// </summary>
		internal StructuralMaterialType GetStrMaterialType()
		{
			try
			{
				return (StructuralMaterialType)MaterialClass;
			}
			catch { }

			return StructuralMaterialType.Wood;
		}

		/// <summary>
		/// Returns true for every instance; MaterialClass is not consulted.
		/// </summary>
		public bool IsWoodConfiguration()
		{
			return true;
		}

		/// <summary>
		/// Copying using reflection from another CommonTypeInfoBase
		/// using this approach because CommonTypeInfoBase here and in derived classes
		/// </summary>
		/// <param name="from"></param>
		public void CopyCommonTypeInfoBaseFields(CommonTypeInfoBase from)
        {
			// GetFields on this exact type returns its instance fields, including the
			// compiler-made backing fields of auto-properties such as TypeUID, so those values are
			// copied too. The static flag is excluded, and derived-class fields are not touched.
			// Values are assigned as they are, so reference-typed members such as Doc and the
			// snapshot objects end up shared with the source. Any exception stops the copy and is
			// swallowed.
			try
			{
				var fields = typeof(CommonTypeInfoBase).GetFields(System.Reflection.BindingFlags.Instance |
					System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
				foreach (var field in fields)
				{
					field.SetValue(this, field.GetValue(from));
				}
			}
			catch { }
		}

		/// <summary>
		/// Returns true if for beam right return because flip facing was applied
		/// </summary>
		public static bool RotateByRightSideRotateType(TotalFrame frame, FamilyInstance beam, FrameSide side, bool rotate180)
		{
			// Convenience form that discards whether a flip was attempted.
			return RotateByRightSideRotateType(frame, beam, side, rotate180, out _);
		}


			/// <summary>
			/// Returns true if for beam right return because flip facing was applied
			/// </summary>
		public static bool RotateByRightSideRotateType(TotalFrame frame, FamilyInstance beam, FrameSide side, bool rotate180, out bool flipWasTriedToApply)
		{
			// Rotates toward the frame's StartToEndDirection, or its reverse, per
			// RIGHT_SIDE_ROTATE_TYPE, and returns the effective half-turn state. None and
			// left-side Rotate return rotate180; right-side Rotate uses the reversed direction and
			// returns its negation. Flip clears a facing flip through FixFlip, rotates normally,
			// then on the right side sets flipWasTriedToApply and inverts the result when
			// FlipFacingIfNeeded reports a flip. On an exception, the result gathered so far is
			// returned, or false if none.
			flipWasTriedToApply = false;
			bool ret = false;
			try
			{
				RightSideRotateType rightRotateType = frame.CommonWallFrameInfo.ToolsSettings.RIGHT_SIDE_ROTATE_TYPE;
				XYZ normalWebPlate = frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
				XYZ revWebPlate = normalWebPlate.Negate();

				switch (rightRotateType)
				{
					case RightSideRotateType.None:
						RotateBeamRevit(frame.GetCreateBeamData(), beam, normalWebPlate, rotate180);
						ret = rotate180;
						break;

					case RightSideRotateType.Rotate:

						if (side == FrameSide.Left)
						{
							RotateBeamRevit(frame.GetCreateBeamData(), beam, normalWebPlate, rotate180);
							ret = rotate180;
						}
						else
						{
							RotateBeamRevit(frame.GetCreateBeamData(), beam, revWebPlate, rotate180);
							ret = !rotate180;
						}

						break;

					case RightSideRotateType.Flip:
						FixFlip(beam, revWebPlate, frame.Get180());
						RotateBeamRevit(frame.GetCreateBeamData(), beam, normalWebPlate, rotate180);
						ret = rotate180;

						if (side == FrameSide.Right)
						{
							flipWasTriedToApply = true;
							if (beam.FlipFacingIfNeeded(revWebPlate))
                            {
								ret = !rotate180;
							}
						}

						break;
				}

				// Runs after every setting, including values that match no case and so rotate
				// nothing.
				BeamCreator.SetFlipedParameter(beam, normalWebPlate, frame.Get180());
			}
			catch
			{
			}

			return ret;
		}

		/// <summary>
		/// Builds the boolean UI rule parameter for ExtendEnds. It is keyed by groupName plus
		/// "rpExtendEnds", labelled with groupIdent and a localized caption, and starts from the
		/// current ExtendEnds value. It is shown when extendEndsEnabled is true, and always while
		/// OPEN_ALL_TREE is on.
		/// </summary>
		public RuleParameterExtended CreateExtendEndsParameter(string groupName, string groupIdent, bool extendEndsEnabled)
		{
			RuleParameterExtended rle = RuleParameterExtended.CreateBooleanParameter(groupName + "rpExtendEnds",
					groupIdent + FramingLocalizationUtils.GetString("globalCaptionButtEndsJoin"), ExtendEnds);
			rle.IsVisible = extendEndsEnabled || GLOBAL_SETTINGS.OPEN_ALL_TREE;
			rle.ToolTipDescription = "BooleanDataTemplateGreen";

			return rle;
		}
	}
}
