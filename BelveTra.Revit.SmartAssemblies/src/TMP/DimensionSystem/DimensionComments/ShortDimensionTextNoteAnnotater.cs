/*
 * Adjusts whether the note for a short dimension is flipped, reusing everything else from the
 * default text-note annotater. The constructor forwards all its dependencies to the base class
 * unchanged. The override returns the caller's flip flag as it came in unless corner joining is
 * enabled and the dimension is horizontal.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;


using BelveTra.Revit.Extentions.Utilities;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.Priority;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;

using Autodesk.Revit.DB;
using IModelParameter = BelveTra.Revit.Extentions.Interfaces.IModelParameter;
using ParameterSetItem = BelveTra.Revit.FramingDimensioning.Model.ParameterSetItem;

using BelveTra.Geometry.Extensions;
using System;

namespace BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.DimensionComments
{
    public class ShortDimensionTextNoteAnnotater : SmartAssembliesDefaultTextNoteAnnotater
    {
        public ShortDimensionTextNoteAnnotater( FourBoundingPlanes elementPlanes, FourBoundingPlanes lastDimensionsPlanes, SmartAssembliesSettingsVM settings, TextNoteType tnType, ViewSection view, System.Func<Autodesk.Revit.DB.Dimension, List<Element>> getElementsInDimensionForCountPurposes, ISmartDimensionsAvailableParameterFilters documentParametersProvider ) : base( elementPlanes, lastDimensionsPlanes, settings, tnType, view, getElementsInDimensionForCountPurposes, documentParametersProvider )
        {
        }

        protected override bool FlipNoteSpecialCaseShortDimension( DimensionInfo dim, PriorityItemOnOff<DimensionableItemType> priorityItem, bool isHorizontal, Autodesk.Revit.DB.Dimension dimDimension, bool flipNote )
        {
            // Any exception raised while reading settings or testing the dimension points is
            // swallowed, and the incoming flag is returned unchanged.
            try
            {
                if( _settings.DimesnionPrioritys.NotePositioningSettings.JoinDimensionCorners )
                {
                    // Vertical dimensions are never altered here.
                    if( isHorizontal )
                    {
                        // The left plane is passed first, so the flag is inverted when the extreme
                        // points lie nearer the left plane: true becomes false and false becomes
                        // true.
                        if( dimDimension.IsMostExtremeDimensionPointsCloserToFirstPlane( _elementPlanes.Left, _elementPlanes.Right, true ) )
                        {
                            flipNote =  !flipNote;
                        }
                    }
                }
                return flipNote;
            }
            catch
            {
            }
            return flipNote;
        }
    }
}
