/*
 * Copies the framing choices of a framed opening onto that opening's settings object and returns
 * it. Export reads the offset, header, top support header and sill values directly, then three
 * private helpers each copy one value from the trimmer manager and from the two cripple stud
 * managers.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Convert
{
    
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
   
    using Ac.Mui;
    public static class ExportSettingsFromOpening
    {
        /// <summary>
        /// Returns the object read from OpeningSettings after the fields below are written onto it.
        /// Any exception is swallowed: the result then holds only the fields written before the
        /// failure, and it is null if fOpening is null or OpeningSettings could not be read.
        /// </summary>
        public static DefaultOpeningFrameInfoBase Export(FrameOpening fOpening)
        {

            DefaultOpeningFrameInfoBase defFrameInfo = null;
            
            try
            {
                defFrameInfo = fOpening.OpeningSettings;
              
                defFrameInfo.OffsetInfo = fOpening.OpeningInfo.OffsetInfo;
                //header
                defFrameInfo.HeaderType = fOpening.OpeningHeader.HeaderType;
                defFrameInfo.HeaderIsSkylightLike = fOpening.OpeningHeader.IsSkylightLike;
                defFrameInfo.HeaderRotateBySlope = fOpening.OpeningHeader.RotateBySlope;


                //topsupportheader
                defFrameInfo.TopSupportHeaderType = fOpening.TopSupportHeader.HeaderType;

                //sill
                defFrameInfo.SillType = fOpening.OpeningSill.SillType;
                defFrameInfo.SillIsSkylightLike = fOpening.OpeningSill.IsSkylightLike;
                defFrameInfo.SillRotateBySlope = fOpening.OpeningSill.RotateBySlope;

                 UpdateTrimmerManager( fOpening.TrimmerStudsManager, defFrameInfo);
                 ApplyDefaultToBottomCrippleManager(fOpening.BottomCrippleStudsManager, defFrameInfo);
                 ApplyDefaultToTopCrippleManager(fOpening.TopCrippleStudsManager, defFrameInfo);
            }
            catch
            {
            }
            return defFrameInfo;
        }

        static void ApplyDefaultToBottomCrippleManager(CrippleStudManager bottomCrippleStudsManager, DefaultOpeningFrameInfoBase exportedOpeningConfig)
		{
            // BottomCrippleBlock must already be non-null on the config; otherwise the exception
            // ends Export early and the top cripple settings are not written.
            exportedOpeningConfig.BottomCrippleBlock.Settings = bottomCrippleStudsManager.GetBottomCrippleSettings();

        }
        static void ApplyDefaultToTopCrippleManager(CrippleStudManager topCrippleStudsManager, DefaultOpeningFrameInfoBase exportedOpeningConfig)
		{
            exportedOpeningConfig.TopCrippleBlock.Settings = topCrippleStudsManager.GetTopCrippleSettings();

        }
        static void UpdateTrimmerManager(MainTrimmerStudManager trimmerManager, DefaultOpeningFrameInfoBase exportedOpeningConfig)
        {
         

            // Only CustomTrimmerType is taken from the trimmer manager.
            exportedOpeningConfig.CustomTrimmerType = trimmerManager.CustomTrimmerType;
        }
    }
}
