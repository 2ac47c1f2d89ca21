/*
 * Holds the line data that stud and cripple placement pass around: an insertion line plus the
 * flanges, intersections, joins and UIDs found while computing it. Both types implement
 * IInsertLineData. Their Transform returns a new object with a transformed line, so callers can
 * shift a computed line by a translation and still keep the original. StudInsertLineData carries
 * only a line and a move flag. CrippleInsertLineData is copied field by field through its copy
 * constructor before its line is replaced.
 */
using BelveTra.ElementUtils.Extensions;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Bottom;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

using Document = Autodesk.Revit.DB.Document;



#nullable enable

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
    /// <summary>
    ///     Линия вставки стойки с признаком сдвига при пересечении с другим элементом.
    /// </summary>
    public class StudInsertLineData : IInsertLineData
    {
        public Line InsertLine { get; set; }

        public bool ElementIsMovedWhenIntersectsWithOtherElement { get; set; }

        public StudInsertLineData(Line insertLine, bool elementIsMovedWhenIntersectsWithOtherElement = false)
        {
            InsertLine = insertLine;
            ElementIsMovedWhenIntersectsWithOtherElement = elementIsMovedWhenIntersectsWithOtherElement;
        }

        public IInsertLineData Transform(Transform t)
        {
            // The move flag is carried over; the as cast yields null if the transformed curve is
            // not a Line.
            return new StudInsertLineData(InsertLine.CreateTransformed(t) as Line, ElementIsMovedWhenIntersectsWithOtherElement);
        }
    }

    /// <summary>
    ///     Данные линии вставки cripple-стойки.
    /// </summary>
    public class CrippleInsertLineData : IInsertLineData
    {
        public Line InsertLine { get; set; }

        public bool ElementIsMovedWhenIntersectsWithOtherElement { get; set; }

        /// <summary>
        /// Flange values filled by the calculators, for example from GetBottomOffsetForTopTrimmer
        /// or BeamCreator.GetFlange, and handed on as the placed item's flanges.
        /// </summary>
        public double BottomFlange;

        public double TopFlange;

        /// <summary>
        /// Element hit above the header point; when set, TopCrippleInsertLineProvider takes its
        /// point as the line end and skips the top-plate offset.
        /// </summary>
        public PointAndElement? TopIntersectCustom;

        public PointAndElement? BottomIntersectCustom;

        /// <summary>
        /// Join recorded where the start was snapped onto a header frame or element; null when no
        /// join was found or when the start was snapped to the opening's top curve.
        /// </summary>
        public PointAndElement? JoinsOnStart;

        public PointAndElement? JoinsOnEnd;

        /// <summary>
        /// Set from the header-frame intersection's AdditionalData when that text parses as a
        /// boolean.
        /// </summary>
        public bool DoNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes;

        public CrippleInsertLineData()
        {
        }

        /// <summary>
        /// BottomIntersectCustom, JoinsOnEnd, the UIDs and the protection-box flag keep their
        /// defaults here.
        /// </summary>
        public CrippleInsertLineData(Line insertLine,
                                     double bottomFlange, double topFlange,
                                     PointAndElement? topIntersectCustom, PointAndElement? joinsOnStart)
        {
            InsertLine = insertLine;

            BottomFlange = bottomFlange;
            TopFlange    = topFlange;

            TopIntersectCustom = topIntersectCustom;
            JoinsOnStart       = joinsOnStart;
        }

        /// <summary>
        /// The copy leaves out the move flag, so Transform loses it.
        /// </summary>
        public CrippleInsertLineData(CrippleInsertLineData data)
            : this (data.InsertLine, data.BottomFlange, data.TopFlange, data.TopIntersectCustom,
                    data.JoinsOnStart)
        {
            BottomIntersectCustom = data.BottomIntersectCustom;
            JoinsOnEnd            = data.JoinsOnEnd;
            DoNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes =
                data.DoNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes;
            TopUID    = data.TopUID;
            BottomUID = data.BottomUID;
        }


        public IInsertLineData Transform(Transform t)
        {
            // Copying first keeps the flanges, intersections, joins, protection-box flag and UIDs;
            // only the line is replaced by its transformed copy.
            var result = new CrippleInsertLineData(this);
            result.InsertLine =InsertLine.CreateTransformed(t) as Line;

            return result;

        }

        /// <summary>
        /// Null unless set; the copy constructor carries both over to transformed copies.
        /// </summary>
        public string? TopUID    = null;
        public string? BottomUID = null;
    }


}
