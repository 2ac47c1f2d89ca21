/*
 * Pairs a nogging's settings with its custom-join block for storage, and OrderNumber is left out
 * of XML serialization. The constructors build Settings from the passed NoggingInfo, keeping the
 * VerticalFreeNogingInfo type when given one, and either take a ready block or migrate one from
 * the old settings. Outside wall mode, InitSettings then derives each array's offset level from
 * the side it is added to. It also forces horizontal offsets and a vertical external/internal type
 * when slope rotation is off.
 */
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    public class NoggingSettings
    {
        [XmlIgnore]
        public int OrderNumber;

        public NoggingBlock Block { get; set; }

        public NoggingInfo Settings { get; set; }

        

        /// <summary>
        /// Parameterless constructor for the XML serializer; Block and Settings stay null.
        /// </summary>
        public NoggingSettings()
        {

        }

        public NoggingSettings(NoggingInfo settings, NoggingBlock block)
        {
            InitSettings(settings);
            Block = block;
        }

        public NoggingSettings(NoggingInfo settings, TotalFrame frame = null)
        {
            // Migration runs before InitSettings. For additional-element data whose first array is
            // in rows, Settings is therefore built from the input after the migrator has moved the
            // row count into the block and set Array1.Number to 1.
            Block = new NoggingBlock()
            {
                Block = ObsoleteNoggingSettingsMigrator.Migrate(settings)
            };
            InitSettings(settings);
        }

        private void InitSettings(NoggingInfo settings, TotalFrame frame = null)
        {
            Settings = new NoggingInfo(settings);
            // For vertical free input, Settings is rebuilt as that subtype so it keeps the derived
            // type.
            if (settings is VerticalFreeNogingInfo)
            {
                Settings = new VerticalFreeNogingInfo(settings as VerticalFreeNogingInfo, true);
            }

            if (!GLOBAL_STATE.IsWall())
            {
                if (Settings?.Array1 != null)
                {
                    // The offset level follows the add side. When a frame is given and a
                    // recalculation is needed, the external/internal type is switched to
                    // Vertically.
                    Settings.Array1.OffsetMeasurementLevel = GetOffsetType(Settings.Array1.AddToSide);
                    if (frame != null)
                    {
                        if (Settings.Array1.IsOffsetTypeRecalculationNeeded(frame, frame.GetCurrentLayerWidth()))
                        {
                            Settings.ExternalInternalType = ExternalInternalType.Vertically;
                        }
                    }
                    if (!settings.RotateBySlope)
                    {
                        Settings.Array1.OffsetCalculationType = OffsetType.Horizontally;
                    }
                }
                if (Settings?.Array2 != null)
                {
                    Settings.Array2.OffsetMeasurementLevel = GetOffsetType(Settings.Array2.AddToSide);
                    if (frame != null)
                    {
                        if (Settings.Array2.IsOffsetTypeRecalculationNeeded(frame, frame.GetCurrentLayerWidth()))
                        {
                            Settings.ExternalInternalType = ExternalInternalType.Vertically;
                        }
                    }
                    if (!settings.RotateBySlope)
                    {
                        Settings.Array2.OffsetCalculationType = OffsetType.Horizontally;
                    }
                }
                // Without slope rotation the external/internal type is always Vertically,
                // overriding anything set above.
                if (!Settings.RotateBySlope)
                {
                    Settings.ExternalInternalType = ExternalInternalType.Vertically;
                }
            }
        }

        /// <summary>
        /// ToExternalSide maps to OnLayerTop, ToInternalSide to OnLayerBottom, and any other side
        /// to OnLayerCenter.
        /// </summary>
        private static ArrayNoggingOffsetType GetOffsetType(BraceAddPossiton addToSide)
        {
            switch (addToSide)
            {
                case BraceAddPossiton.ToExternalSide:
                    return ArrayNoggingOffsetType.OnLayerTop;
                case BraceAddPossiton.ToInternalSide:
                    return ArrayNoggingOffsetType.OnLayerBottom;
            }
            return ArrayNoggingOffsetType.OnLayerCenter;
        }
    }
}
