/*
 * Declares three nested enumerations inside an otherwise empty class, so other code names them
 * through the class, for example FormElementsBid.ExitCodes. No member is given an explicit number,
 * so each value is its position, counting from zero.
 */
using System.Resources;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace BelveTra.Revit.Extentions.VB
{
    internal class FormElementsBid
    {
        /// <summary>
        /// None is zero, so it is what an unassigned ExitCodes variable holds. Inserting a member
        /// shifts the numbers of every member after it.
        /// </summary>
        internal enum ExitCodes
        {
            None,
            AdjustView,
            PickElement,
            Configuration,
            AnalyseAreas,
            ChooseCategory,
            Changed,
            AnalyseQuantities,
            ConfigureGrouping,
            InsertComponents,
            RoomNumbering,
            SpaceNumbering,
            SetAreaName,
            SetAreaNumber,
            BackToEnergy,
            CalculateThermalLossParameters,
            Loading,
            ReplaceWindowWithWindow,
            ReplaceCurtWallWithWindow,
            ReplaceDoorWithDoor,
            ModifyWindowAssembly,
            ModifyDoorAssembly,
            AddWindowToCurtainWall,
            ResizeAssemblyByWindow,
            ResizeWindowByAssembly,
            DataInit,
            ExplodeWall,
        }

        /// <summary>
        /// Private, so only code inside FormElementsBid can use this type.
        /// </summary>
        private enum ModificationModes
        {
            None,
            ChangeValues,
            ChangeMaterial,
            ChangeFamilyType,
            ChangeEnergyGroup,
        }

        /// <summary>
        /// Normal is zero, so it is the default for an unset WorkMode.
        /// </summary>
        public enum WorkMode
        {
            Normal,
            FromAnalyseEnergy,
            ModifyEnergy,
        }
    }
}
