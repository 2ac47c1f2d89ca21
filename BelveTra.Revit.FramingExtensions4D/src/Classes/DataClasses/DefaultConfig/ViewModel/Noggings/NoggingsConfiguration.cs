/*
 * Holds the list of nogging settings that a configuration starts with, and the wrapper that
 * carries a nogging's custom connection. The filled constructor picks one preset from
 * DefaultFrameInfo by flag. It builds each entry through the NoggingSettings constructor that
 * migrates its block from the old settings.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    public class NoggingBlock
    {
        public NoggingBlock()
        {

        }

        public CustomConnectionBase Block { get; set; }

    }


    public class NoggingsConfiguration
    {
        public List<NoggingSettings> Noggings { get; set; }

        /// <summary>
        /// Leaves Noggings null.
        /// </summary>
        public NoggingsConfiguration()
        {

        }


        public NoggingsConfiguration(DefaultFrameInfo defaultFrameInfo, bool isVertical = false, bool isCutOpening = false, bool isVerticalFree = false)
        {
            // Flags are checked in the order vertical, vertical free, cut opening, so if several
            // are true the first one wins; each of these gives a list with one entry.
            if (isVertical)
            {
                Noggings = new List<NoggingSettings>() { new NoggingSettings(defaultFrameInfo.DefaultVerticalNoggingInfo) };
            }
            else if (isVerticalFree)
            {
                Noggings = new List<NoggingSettings>() { new NoggingSettings(defaultFrameInfo.DefaultVerticalFreeNoggingInfo) };
            }
            else if (isCutOpening)
            {
                Noggings = new List<NoggingSettings>() { new NoggingSettings(defaultFrameInfo.DefaultCutOpeningsInfo) };
            }
            else
            {
                // With no flag set, the list holds the eight standard nogging presets in order.
                Noggings = new List<NoggingSettings>()
                { 
                    new NoggingSettings(defaultFrameInfo.DefaultNoggingInfo),
                    new NoggingSettings(defaultFrameInfo.DefaultNoggingInfo2),
                    new NoggingSettings(defaultFrameInfo.DefaultNoggingInfo3),
                    new NoggingSettings(defaultFrameInfo.DefaultNoggingInfo4),
                    new NoggingSettings(defaultFrameInfo.DefaultNoggingInfo5),
                    new NoggingSettings(defaultFrameInfo.DefaultNoggingInfo6),
                    new NoggingSettings(defaultFrameInfo.DefaultNoggingInfo7),
                    new NoggingSettings(defaultFrameInfo.DefaultNoggingInfo8),
                }; 
            }
        }
    }
}
