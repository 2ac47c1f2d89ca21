/*
 * Splits a part inside a Revit TransactionGroup, reads the front-face profile of every resulting
 * part, and then rolls the group back. The model ends up as it was, and only the collected profile
 * data outlives the call. The split itself is passed in as an action, and the frame vectors fix
 * which face counts as the front and how its loop is oriented. GlobalTransaction commits bracket
 * the group: one before it starts, one before the split, and one before each rollback.
 */
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using BelveTra.ElementUtils;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound
{
    public class ProfileCurveModelsProvider
    {
        private Document _doc;
        private Action _splitParts;
        private Part _part;
        private FrameVectors _frameVectors;

        public ProfileCurveModelsProvider(Part part, Document doc, FramingHost frameHost, Action splitParts)
        {
            _part = part;
            _doc = doc;
            _frameVectors = new FrameVectors(frameHost);
            _splitParts = splitParts;
        }

        /// <summary>
        /// Returns the profile models of the parts produced by the split. Parts whose
        /// BUILD_IN_PLACE flag is true are skipped. A part whose face or profile lookup throws, or
        /// whose profile is null, is silently dropped, so the list can be shorter than the part
        /// count or empty.
        /// </summary>
        public List<ProfileCurveModel> Provide()
        {
            GlobalTransaction.CommitOnlyTransaction();

            TransactionGroup transGroup = new TransactionGroup(_doc);
            transGroup.Start("Get Splitted Parts Profiles And Rollback TransactionGroup");

            GlobalTransaction.CommitTransactionWallPlus();

            try
            {
                // A failed split rolls the group back and the error is passed on to the caller.
                _splitParts();
            }
            catch
            {
                GlobalTransaction.CommitTransactionWallPlus();
                transGroup.RollBack();
                throw;
            }

            var profileCurveModels = new List<ProfileCurveModel>();

            // Parts are read after the split and before the rollback, so they are the split pieces
            // rather than the original part.
            var parts = PartUtilities.GetAllParts(_part);
            foreach (var p in parts)
            {
                try
                {
                    bool notBBox = p.GetParameterValueAsBooleanNotNullable(GLOBAL_PARAMETERS.BUILD_IN_PLACE);
                    if (notBBox == false)
                    {
                        var faces = p.GetFacesAll(out var transf, true, false);
                        var frontFace = faces.GetPartFrontFace(transf, _frameVectors.Normal);

                        var loopCurves = frontFace.GetFaceProfileModel(_frameVectors.LeftToRight, _frameVectors.BottomToTop, true);

                        if (loopCurves != null)
                        {
                            profileCurveModels.Add(loopCurves);
                        }
                    }
                }
                catch
                {
                }
            }

            // Both the success path and the catch path commit and then roll back, so the group is
            // never left open.
            GlobalTransaction.CommitTransactionWallPlus();
            transGroup.RollBack();

            return profileCurveModels;
        }
    }
}
