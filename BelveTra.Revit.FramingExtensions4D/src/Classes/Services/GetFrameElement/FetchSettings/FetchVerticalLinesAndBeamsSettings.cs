using System;
using System.Linq;

using Autodesk.Revit.DB;

using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement.FetchSettings
{
    /// <summary>
    /// Keeps settings of what we will be fetched into output list of VerticalLines
    /// </summary>
    public class FetchVerticalLinesAndBeamsSettings
    {
        /// <summary>
        /// There are 2 options to get copies studs:
        /// alt1. 
        /// If we need to place hardware on copied frame studs we have to change the wall draw direction in order to get hardware low bandter elevation.
        /// This setter will be uded by StudDistanceComparer to check if current stud in the loop is in fact a copied and transmitted studs, and to sort it accordingly
        /// and for instance place conection hardware in the middle of such a stud, becuase it will simulate each side studs together,
        /// which will prevent duplicated hardware, or hardware located on edge of both side studs/segment.
        /// alt2.
        /// Fell free to not to exchange Draw direction, but to call this method.
        /// the result: same as in alt1.
        /// if neiter of this 2 operations are performed - studs are attached purpendilarly on both side studs/segment 
        /// </summary>
        public bool CopiedAndExternalElementsInFrame = false;

        /// <summary>
        /// If false - will not serch for vertical studs and no vertical studs will be present in result
        /// </summary>
        public bool Studs = true;

        /// <summary>
        /// If false - will not fetch studs even if studs are in the frame but no segment with one of them exists!
        /// reason - for instance the wall is in a wall group but is not included in alaysis. but studs are still present in the frame since it was analyzed.
        /// 
        /// later, maybe this option could be taken as a build in parameter - BasedWallID, which gives a first segment start stud a refernce to the fetched wall, seaking
        /// that such a wall is in a group - the built in point will be present inside the first stud segment
        /// Wall group check such a wall is not present in the currently opened document - we should not call analyze of such group,
        /// but we could in CopiedAndExternalElements mode. 
        /// In this example after deleting of a curtain family from this wall in the group - we will have a copied frame element witg a nearest stud's vertical axis line
        /// representing the build in point of the deleted wall in fact.
        /// Such an element should not be analyzed as a copied frame element, it should stay until user will decide to restore it
        /// </summary>
        public bool TakeStudssEvenIfNoBeamsPresentMeaningThatTheyAreDeleted = false;

        /// <summary>
        /// If false - will ne be included in result and only detected studs will be represented by VerticalAxis lines
        /// </summary>
        public bool FrameEnds = true;

        /// <summary>
        /// If false - will not fetch frame ends, even if ends are present in the frame but segment with them was removed!
        /// </summary>
        public bool TakeFrameEndsEvenIfNoBeamsPresent = false;

        /// <summary>
        /// If false - will not search for additional stud elements, cut lines along additional elements and will not update such lines depending on additional elemenm properties
        /// </summary>
        public bool AdditionalStuds = true;

        /// <summary>
        /// If false - will not search for additional stud which act as support for an additional stud
        /// </summary>
        public bool AdditionalSupportStuds = true;
        /// <summary>
        /// If false - will not search for top ridge beam obejcts and include to result
        /// </summary>
        public bool TopRidges = true;
        /// <summary>
        /// If false - will not search for bottom ridge beam obejcts and include to result
        /// </summary>
        public bool BottomRidges = true;
        /// <summary>
        /// If false - will not search for Tjoin objects, 
        /// to prevent cross a crossecting vertical line against tjoin
        /// </summary>
        public bool Tjoin = true;
        /// <summary>
        /// If false - will not allow multy edge crossing, blocks cross vsegment lines 
        /// to prevent segment cross in an edge part and if such block was getted - 
        /// will move it to the center of frame thickness
        /// </summary>
        public bool SupportStuds = false;
        /// <summary>
        /// If false - will not fetch vertical nogging beam objects
        /// </summary>
        public bool VerticalNoggings = false;
        /// <summary>
        /// You can apply a filters, for instance only elements which are placed at ground lefel or for instance segments all segments that lays and cross a specific wall location
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Predicate<object> Filter = (_) => true;
        /// <summary>
        /// For opening line settings
        /// </summary>
        public FetchOpeningVerticalLinesAndBeamsSettings OpeningSettings = new FetchOpeningVerticalLinesAndBeamsSettings();

        /// <summary>
        /// settings for axis of blocks
        /// </summary>
        public FetchCustomElementsAxisSettings CustomBlockSettings = new FetchCustomElementsAxisSettings();

        /// <summary>
        /// Every flag starts at its field value: studs, frame ends, additional and support
        /// additional studs, ridges and T-joins are on, and support studs and vertical noggings are
        /// off.
        /// </summary>
        internal static FetchVerticalLinesAndBeamsSettings GetDefaultSettings()
        {
            return new FetchVerticalLinesAndBeamsSettings();
        }

        /// <summary>
        /// Used for split plates. All opening lines are taken except bottom and top trimmers, and
        /// trimmers are kept only when their element has a volume above zero.
        /// </summary>
        internal static FetchVerticalLinesAndBeamsSettings GetSettingsForSplitPlates()
        {
            var settings = GetDefaultSettings();
            settings.OpeningSettings = FetchOpeningVerticalLinesAndBeamsSettings.GetAllSettings(false);
            settings.OpeningSettings.BottomTrimmer = false;
            settings.OpeningSettings.TopTrimmer = false;
            // The manager filter always accepts, so only the per-element volume check removes
            // trimmers.
            settings.OpeningSettings.TrimmersFilter = new FetchTrimersFilter
            {
                SingleStudManagerFilter = (manager) => { return true; },
                SingleElementFilter = (element) => 
                { 
                    return Utilities.DoubleUtilities.IsMoreThenZero(VolumeUtils.GetElementVolume(element)); 
                }
            };

            return settings;
        }

        /// <summary>
        /// Starts from the field values and also turns on support studs and vertical noggings. The
        /// argument only decides whether openings skip the build-in place.
        /// </summary>
        internal static FetchVerticalLinesAndBeamsSettings GetAllVerticalSettings(bool takeAdjutedCouples = true)
        {
            var settings = new FetchVerticalLinesAndBeamsSettings();
            settings.SupportStuds = true;
            settings.VerticalNoggings = true;
            settings.OpeningSettings.DontTakeBuildInPlace = takeAdjutedCouples;
            return settings;
        }

        /// <summary>
        /// Turns off every fetch flag and uses the opening settings' own none variant, giving a
        /// base where callers switch on only what they need. Filter and CustomBlockSettings keep
        /// their field values.
        /// </summary>
        internal static FetchVerticalLinesAndBeamsSettings GetNoneSettings()
        {
            FetchVerticalLinesAndBeamsSettings settings = new FetchVerticalLinesAndBeamsSettings()
            {
                Studs = false,
                TakeStudssEvenIfNoBeamsPresentMeaningThatTheyAreDeleted = false,
                FrameEnds = false,
                TakeFrameEndsEvenIfNoBeamsPresent = false,
                AdditionalStuds = false,
                AdditionalSupportStuds = false,

                TopRidges = false,
                BottomRidges = false,

                Tjoin = false,

                SupportStuds = false,
                VerticalNoggings = false,

                OpeningSettings = FetchOpeningVerticalLinesAndBeamsSettings.GetNoneSettings()
            };
            return settings;
        }
    }
}
