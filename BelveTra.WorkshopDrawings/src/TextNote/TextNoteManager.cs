/*
 * Creates Revit text notes beside dimensions and records each one for later use. The dimension
 * overload of CreateTextNote asks the position strategy for the origin, underline start, direction
 * and alignment. It shifts the origin by the scaled offset and turns the note by a quarter turn
 * when the dimension is not horizontal. The creation overload then makes the note, sets its type
 * and parameters, regenerates the document, measures the text width from its font, and adds a
 * TextNoteExtendedInfo to CreatedTextNotes. For AboveLine settings it also nudges the note into
 * place. The smart-dimension subclass builds the text with a formula evaluator and creates nothing
 * when the text is blank.
 */
using Autodesk.Revit.DB;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.WorkshopDrawings.TextNote.Persistance;
using BelveTra.WorkshopDrawings.TextNote.TextNoteFormula;
using BelveTra.WorkshopDrawings.TextNote.TextNotePossition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.WorkshopDrawings.TextNote
{
    public class TextNoteManager
    {

        public List<Element> CreatedCorners = new List<Element>();
        /// <summary>
        /// The creation overload appends one entry here for each note it creates.
        /// </summary>
        public List<TextNoteExtendedInfo> CreatedTextNotes = new List<TextNoteExtendedInfo>();
        
        
        private readonly TextNoteType _tnType = null;
        private readonly View _view = null;
        private Plane _viewPlane;
        private readonly TextNoteGeneralSettingsBase _settingsBase;
        private readonly ITextNotePossitionStrategy _textNotePossitionStrategy;
        
        /// <summary>
        /// Multiplying a pixel width by this gives feet in CreateTextNote. For example, 432 px
        /// times 1/864 gives 0.5.
        /// </summary>
        private static readonly double KoefPixelsToFeet = 1.0 / 864.0; // 1/864 = 0.0011574074074074073

        public TextNoteManager(TextNoteType tnType, View view, TextNoteGeneralSettingsBase settings, ITextNotePossitionStrategy textNotePossitionStrategy)
        {
            _textNotePossitionStrategy = textNotePossitionStrategy;
            _tnType = tnType;
            _view = view;
            _settingsBase = settings;
        }

        public View View => _view;

        #region CreationText
        public Autodesk.Revit.DB.TextNote CreateTextNote(Dimension dimension, PositionType simplifiedPosition, string dimensionComment)
        {
            bool isDimHorizontal = IsHorizontal(dimension);

            //directions
            var lineDirection = _textNotePossitionStrategy.GetTextNoteLineDirection(simplifiedPosition);
            // For a non-horizontal dimension, only the text's upward direction changes, to the
            // view's left. lineDirection, used for the underline, keeps the strategy's value.
            XYZ verticalDirectionForTextOriginal = _view.UpDirection;
            if (!isDimHorizontal)
            {
                // change the direction only for the text possition, to not affect the underline direction
                verticalDirectionForTextOriginal = _view.RightDirection.Negate();
            }

            XYZ originTextNotePossition = _textNotePossitionStrategy.GetTextNotePositionOrigin(dimension, simplifiedPosition);

            double offset = 0;

            // With null settings the offset stays 0 and the AboveLine adjustment below is skipped.
            // Otherwise the offset is multiplied by the view scale. For example, an offset of 0.01
            // at scale 50 moves the origin 0.5 ft along lineDirection.
            if (_settingsBase != null)
            {
                offset = _settingsBase.Offset;
                if (!DoubleUtilities.IsZero(offset))
                {
                    originTextNotePossition += lineDirection * (offset * _view.Scale);
                }
            }

            double rotation = 0;

            if (!isDimHorizontal)
            {
                rotation = 0.5 * Math.PI;
            }

            TextNoteCreationData textNoteCreationData = new TextNoteCreationData()
            {
                Possition = originTextNotePossition,
                TextNodeUnderlineStartPossition = _textNotePossitionStrategy.TextNodeUnderlineStartPossition(dimension, simplifiedPosition),
                TextNodeUnderlineDirection = lineDirection,
                Offset = offset,
                Text = dimensionComment,
                SimplifiedPosition = simplifiedPosition,
                Alignment = _textNotePossitionStrategy.GetTextNoteTextAlignment(simplifiedPosition),
                Rotation = rotation
            };


            return CreateTextNote(textNoteCreationData, _view, _tnType, verticalDirectionForTextOriginal, dimension);
        }


        /// <summary>
        /// A dimension counts as horizontal whenever its line is not parallel to the view's up
        /// direction, in either sense, so diagonal dimensions count as horizontal too. The
        /// dimension's Curve is expected to be a Line.
        /// </summary>
        private bool IsHorizontal(Dimension dimension)
        {
            return !VectorUtils.IsVectorsEqualAnySide(_view.UpDirection, (dimension.Curve as Autodesk.Revit.DB.Line).Direction);
        }

        public Autodesk.Revit.DB.TextNote CreateTextNote(TextNoteCreationData creationData, View view, TextNoteType textNoteType, XYZ verticalDirectionForTextOriginal, Dimension dim)
        {
            Autodesk.Revit.DB.TextNote tn = TextNoteUtils.NewTextNote(view.Document, view, creationData.Possition, creationData.Alignment, creationData.Text, textNoteType, creationData.Rotation);
            if (tn != null)
            {
                if (textNoteType != null)
                {
                    Element el = tn;
                    // The type id of textNoteType is applied to the note after creation through
                    // ChangeTypeId.
                    ElementInfoUtils.ChangeTypeId(ref el, textNoteType.Id);
                }

                // The alignment flags are stored in PUBLISH_COORD as their integer value.
                ParameterUtilsAc.SetParameterValue(tn, BuiltInParameter.PUBLISH_COORD, (int)creationData.Alignment);
                ParameterUtilsAc.SetParameterValue(tn, BuiltInParameter.TEXT_DISPLAY_STYLE, 1024);

                // The document is regenerated so the type change and parameter values take effect
                // before the note's type and font are read below.
                DocumentRefreshUtils.RegenerateDocument(view.Document);

                var font = TextNoteUtils.GetFont(tn.TextNoteType);
                var drawSize = TextNoteUtils.GetTextWidth(font, tn.Text); //in pixels

                // Example: a text 432 px wide gives 0.5 ft; with a background offset of 0.01 added
                // on both sides, the width becomes 0.52.
                double width = drawSize.Width * KoefPixelsToFeet; // from pixels to Feet
                double backgroundOffset = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(tn.TextNoteType, BuiltInParameter.TEXT_BACKGROUND_OFFSET);

                width += 2 * backgroundOffset;
                if (TextNoteUtils.InsertTextNotesBy2016Methods == false)
                {
                    // The width is applied only when InsertTextNotesBy2016Methods is false. The
                    // paper width is multiplied by the view scale before FixWidthToFit adjusts it.
                    tn.Width = width * view.Scale;
                    FixWidthToFit(tn);
                }

                // The underline length is a model distance, so it is divided by the view scale to
                // match the paper-unit width and offset. For example, 0.52 + 0.01 + 5 / 50 gives
                // 0.63.
                double underlineLength = creationData.Possition.DistanceTo(creationData.TextNodeUnderlineStartPossition);
                CreatedTextNotes.Add(new TextNoteExtendedInfo(tn, creationData.TextNodeUnderlineStartPossition, creationData.TextNodeUnderlineDirection, width + creationData.Offset + underlineLength / _view.Scale, creationData.SimplifiedPosition, dim?.DimensionType?.Name, dim));

                if (_settingsBase != null && _settingsBase.TextNotePositionType == TextNotePosition.AboveLine)
                {
                    double extraDigitsAfetrDecimalPoint = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(dim.DimensionType, BuiltInParameter.DIM_EXTRA_DIGITS_AFTERDECPNT);
                    // The three moves shift the note along its upward direction: up by half its
                    // height, down by 3% of its height (0.3 / 10), and up by the dimension type's
                    // DIM_EXTRA_DIGITS_AFTERDECPNT value. Each amount is multiplied by the view
                    // scale.
                    TransformationUtils.MoveElement(tn, verticalDirectionForTextOriginal * (tn.Height / 2 * _view.Scale), true);//move element to position, because text notes always use top alignment
                    TransformationUtils.MoveElement(tn, verticalDirectionForTextOriginal.Negate() * (tn.Height * 0.3 * _view.Scale / 10), false);//text note have hidden space down of text, we should remove it as we can
                    TransformationUtils.MoveElement(tn, verticalDirectionForTextOriginal * (extraDigitsAfetrDecimalPoint * _view.Scale), true);
                }
            }
            return tn;
        }

        /// <summary>
        /// Any exception from AnnotationUtils.FixWidthToFit is swallowed, so the note keeps the
        /// width set just before the call.
        /// </summary>
        static void FixWidthToFit(Autodesk.Revit.DB.TextNote tn)
        {
            try
            {
                AnnotationUtils.FixWidthToFit(tn);
            }
            catch
            {
            }
        }

        #endregion

    }


    /// <summary>
    /// Uses DefaultSmartDimesnionsTextNotePossitionStrategy built from the view, with the same
    /// bounding planes passed for both of its plane arguments.
    /// </summary>
    public class TextNoteManagerSmartDimensions : TextNoteManager
    {

        private readonly TextNoteFormulaEvaluator _textNoteFormulaEvaluator;
        private readonly int _ruleCategory;
        private readonly int _ruleGroupId;

        public TextNoteManagerSmartDimensions(FourBoundingPlanes boundingPlanes, TextNoteType tnType, View view, TextNoteGeneralSettingsBase settings, TextNoteFormulaEvaluator textNoteFormulaEvaluator,
                                                int ruleCategory, int ruleGroupId) :
            base(tnType, view, settings, new DefaultSmartDimesnionsTextNotePossitionStrategy(view, boundingPlanes, boundingPlanes))
        {
            _ruleGroupId = ruleGroupId;
            _ruleCategory = ruleCategory;
            _textNoteFormulaEvaluator = textNoteFormulaEvaluator;
        }

        /// <summary>
        /// The evaluator gets the element-counting helper as a delegate, along with the rule
        /// category and group ids. A null, empty or whitespace result creates no note and returns
        /// null.
        /// </summary>
        public Autodesk.Revit.DB.TextNote CreateTextNotesSmartDimensions(Dimension dimension, PositionType simplifiedPosition, TextNoteFormula.TextNoteFormula formula, TextNoteText textNoteText)
        {
            string dimenionComment = _textNoteFormulaEvaluator.GetDimensionComment(dimension, formula, textNoteText, GetElementsInDimensionForCountPurposes, _ruleCategory, _ruleGroupId);
            if (!string.IsNullOrWhiteSpace(dimenionComment))
            {
                return CreateTextNote(dimension, simplifiedPosition, dimenionComment);
            }

            return null;
        }

        public static List<Element> GetElementsInDimensionForCountPurposes(Dimension dim)
        {
            return GetElementsInDimensionForCountPurposes(dim, null);
        }

        /// <summary>
        /// When the dimension references exactly two elements and a main element is given, every
        /// entry with the main element's id is removed. Otherwise, the first and last entries are
        /// dropped while more than one remains. For example, [A,B,C,D] becomes [B,C], [A,B] becomes
        /// [B], and [A] stays as it is. Duplicates by Id are then removed.
        /// </summary>
        public static List<Element> GetElementsInDimensionForCountPurposes(Dimension dim, Element mainElement)
        {
            var list = DimensionUtils.GetElements(dim);

            if (list.Count == 2 && mainElement != null)
            {
                list.RemoveAll(x => x.Id == mainElement.Id);
            }
            else
            {
                if (list.Count > 1)
                {
                    list.RemoveAt(0);
                }

                if (list.Count > 1)
                {
                    list.RemoveAt(list.Count - 1);
                }
            }

            return list.DistinctByExt(x => x.Id)
                .ToList();
        }

    }
}
