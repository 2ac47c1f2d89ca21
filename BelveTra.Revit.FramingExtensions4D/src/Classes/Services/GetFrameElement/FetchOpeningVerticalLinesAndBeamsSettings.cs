/*
 * Holds the choices for which vertical members and beams around an opening a fetch should take:
 * kings, trimmers, top and bottom trimmers, top and bottom cripples, and header and sill frame
 * studs. It also holds a side, a build-in-place exclusion and a pair of trimmer filters. The
 * static factories build preset combinations of these flags. GetKingsAndTrimmers starts from the
 * GetNoneSettings preset and switches two flags back on. A new instance takes every member type,
 * has None off and uses both sides.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement
{
    public class FetchOpeningVerticalLinesAndBeamsSettings
    {
        /// <summary>
        /// Reads and writes _side, so a new instance reports LeftAndRight until a caller changes
        /// it.
        /// </summary>
        public FrameSide Side { get => _side; set => _side = value; }
        /// <summary>
        /// Do not take any of them
        /// </summary>
        public bool None = false;
        /// <summary>
        /// Take King
        /// </summary>
        public bool King = true;
        /// <summary>
        /// Take Trimmers
        /// </summary>
        public bool Trimmer = true;
        /// <summary>
        /// Take Top Trimmers
        /// </summary>
        public bool TopTrimmer = true;
        /// <summary>
        /// Take Bottom Trimmers
        /// </summary>
        public bool BottomTrimmer = true;
        /// <summary>
        /// Take Top Cripples
        /// </summary>
        public bool TopCripple = true;
        /// <summary>
        /// Take Bottom Cripples
        /// </summary>
        public bool BottomCripple = true;
        /// <summary>
        /// Take HeaderFrameStud
        /// </summary>
        public bool HeaderFrameStud = true;
        /// <summary>
        /// Take SillFrameStud
        /// </summary>
        public bool SillFrameStud = true;
        /// <summary>
        /// To get only most inside king
        /// </summary>
        public bool GetOnlyMostInsideKingStud = false;
        /// <summary>
        /// Backing field for Side. The default means both sides are fetched unless a caller narrows
        /// it.
        /// </summary>
        private FrameSide _side = FrameSide.LeftAndRight;

        /// <summary>
        /// Defaults to true. Only GetAllSettings sets it from a parameter; the other presets keep
        /// this default.
        /// </summary>
        public bool DontTakeBuildInPlace = true;

        /// <summary>
        /// XmlIgnore keeps XmlSerializer away from the filter, whose fields are delegates. A
        /// deserialized instance therefore gets a fresh filter that accepts everything.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public FetchTrimersFilter TrimmersFilter = new FetchTrimersFilter();


        /// <summary>
        /// Preset that takes only the innermost king stud. King and GetOnlyMostInsideKingStud are
        /// set, and every other take flag is cleared. None stays false and DontTakeBuildInPlace
        /// stays true from the defaults.
        /// </summary>
        public static FetchOpeningVerticalLinesAndBeamsSettings GetOnlyMostInsideKingsSettings()
        {
            FetchOpeningVerticalLinesAndBeamsSettings result = new FetchOpeningVerticalLinesAndBeamsSettings();
            result.GetOnlyMostInsideKingStud = true;
            result.King = true;
            result.Trimmer = false;
            result.TopTrimmer = false;
            result.BottomTrimmer = false;
            result.TopCripple = false;
            result.BottomCripple = false;
            result.HeaderFrameStud = false;
            result.SillFrameStud = false;
            return result;
        }

        /// <summary>
        /// Preset that takes every member type. Each flag is set explicitly even where it matches
        /// the default, so the result is the same whatever the field initializers say. The
        /// build-in-place exclusion comes from the caller.
        /// </summary>
        public static FetchOpeningVerticalLinesAndBeamsSettings GetAllSettings(bool doNotTakeBuildInPlace)
        {
            FetchOpeningVerticalLinesAndBeamsSettings result = new FetchOpeningVerticalLinesAndBeamsSettings();
            result.None = false;
            result.GetOnlyMostInsideKingStud = false;
            result.King = true;
            result.Trimmer = true;
            result.TopTrimmer = true;
            result.BottomTrimmer = true;
            result.TopCripple = true;
            result.BottomCripple = true;
            result.HeaderFrameStud = true;
            result.SillFrameStud = true;
            result.DontTakeBuildInPlace = doNotTakeBuildInPlace;
            return result;
        }
        /// <summary>
        /// Preset that takes nothing: None is set and every take flag is cleared.
        /// </summary>
        public static FetchOpeningVerticalLinesAndBeamsSettings GetNoneSettings()
        {
            FetchOpeningVerticalLinesAndBeamsSettings result = new FetchOpeningVerticalLinesAndBeamsSettings();
            result.None = true;
            result.GetOnlyMostInsideKingStud = false;
            result.King = false;
            result.Trimmer = false;
            result.TopTrimmer = false;
            result.BottomTrimmer = false;
            result.TopCripple = false;
            result.BottomCripple = false;
            result.HeaderFrameStud = false;
            result.SillFrameStud = false;
            return result;
        }

        public static FetchOpeningVerticalLinesAndBeamsSettings GetKingsAndTrimmers()
        {
            // The preset is built from GetNoneSettings, so None has to be cleared again here.
            // Otherwise the None flag would still be set alongside King and Trimmer.
            FetchOpeningVerticalLinesAndBeamsSettings result = GetNoneSettings();
            result.None = false;
            result.King = true;
            result.Trimmer = true;
            return result;
        }
    }

    /// <summary>
    /// Filters applied when trimmers are fetched. Both defaults accept every input, so an unchanged
    /// instance filters nothing out.
    /// </summary>
    public class FetchTrimersFilter
    {
        public Predicate<TrimmerStudManager> SingleStudManagerFilter = manager => true;

        public Func<Element, bool> SingleElementFilter = element => true;

    }
}
