/*
 * Builds a dimension's note text from an ordered list of formula items, and picks the measured
 * element a parameter value is read from. GetDimensionComment adds each item's prefix, evaluated
 * value and suffix. Quantities come from the element list that the caller's delegate returns.
 * Comments read a parameter from one element, chosen by GetElementToEvaluate among
 * DimensionUtils.GetElements. The three constructor delegates handle parameter reading, count
 * adjustment and group lookup, and every call shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.WorkshopDrawings.Features.TextNoteFormula;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;

namespace BelveTra.WorkshopDrawings.TextNote.TextNoteFormula;

public class TextNoteFormulaEvaluator
{
    private readonly Func<string, Element, object> _elementParameterEvaluator;
    /// <summary>
    /// When set, this receives the dimension and the raw element count, and its result is printed
    /// in place of that count; when null, the raw count is printed.
    /// </summary>
    private readonly Func<Dimension, int, int> _measuredElementCountInDimension;
    private readonly Func<Element, int> _getGroupId;

    public TextNoteFormulaEvaluator(Func<string, Element, object> elementParameterEvaluator,
        Func<Dimension, int, int> measuredElementCountInDimension, Func<Element, int> getGroupId)
    {
        _elementParameterEvaluator = elementParameterEvaluator;
        _measuredElementCountInDimension = measuredElementCountInDimension;
        _getGroupId = getGroupId;
    }

    public string GetDimensionComment(
        Dimension dimension,
        TextNoteFormula formula,
        TextNoteText textNoteText,
        Func<Dimension,List<Element>> elementsInDimensionForCountPurposes, 
        int ruleCategoryId,
        int ruleGroupId)
    {
        var res = "";
        try
        {
            // The list is fetched once before the loop, so every Quantity item prints the same
            // count; comment items use a separate list from DimensionUtils.
            List<Element> elementsInDimension = elementsInDimensionForCountPurposes
                .Invoke(dimension);

            foreach (DimensionMarkMajorItemBase formulaItem in formula.SelectedItems)
            {
                res += formulaItem.Prefix;

                switch (formulaItem.Parameter)
                {
                    case DimensionMarkMajorItemType.Quantity:
                        res += EvaluateQuantity(dimension, elementsInDimension);
                        break;
                    case DimensionMarkMajorItemType.DimensionName:
                        res += textNoteText.Text;
                        break;
                    case DimensionMarkMajorItemType.DimensionComment:
                        res += EvaluateTextNoteParameter(
                            textNoteText,
                            DimensionUtils.GetElements(dimension),
                            ruleCategoryId,
                            ruleGroupId);
                        break;
                }

                res += formulaItem.Suffix;
            }
        }
        catch { }

        // If any step throws, the catch leaves res holding the text added before the failure, so a
        // partial string can be returned.
        return res;
    }

    private string EvaluateQuantity(Dimension dim, List<Element> elementsInDimension)
    {
        if (_measuredElementCountInDimension != null)
        {
            // For example, five elements and a delegate that returns 3 print "3".
            return _measuredElementCountInDimension(dim, elementsInDimension.Count).ToString();
        }

        return elementsInDimension.Count.ToString();
    }

    private string EvaluateTextNoteParameter(
        TextNoteText textNoteText,
        List<Element> elementsInDimension,
        int ruleCategoryId = -1,
        int ruleGroupId = -1)
    {
        Element elementToEvaluate = GetElementToEvaluate(
            elementsInDimension,
            ruleCategoryId,
            ruleGroupId,
            _getGroupId);

        // elementToEvaluate is null when the dimension reports no elements, and the evaluator
        // receives that null as it is.
        object val = _elementParameterEvaluator(textNoteText.Parameter.Id, elementToEvaluate);
        if (val != null)
        {
            if (val is Material mat)
            {
                return mat.Name;
            }

            return val.ToString();
        }

        return string.Empty;
    }

    /// <summary>
    /// With exactly one element, that element is returned at once. If both rule ids are -1, the
    /// first element is used, or null for an empty list. Otherwise the fallback is the second
    /// element when there are more than two. Elements matching ruleCategoryId by category or
    /// ruleGroupId by group are preferred: one or two matches give the first, three give the
    /// second, and four or more give the third. So five elements with three matches return the
    /// middle match. If the filter throws, the fallback stands.
    /// </summary>
    public static Element GetElementToEvaluate(
        List<Element> elementsInDimension,
        int ruleCategoryId,
        int ruleGroupId,
        Func<Element, int> getGroupId)
    {
        Element el = elementsInDimension.FirstOrDefault();

        if (elementsInDimension.Count == 1)
        {
            return el;
        }

        if (ruleCategoryId != -1 || ruleGroupId != -1)
        {
            if (elementsInDimension.Count > 2)
            {
                el = elementsInDimension[1];
            }

            try
            {
                List<Element> elementsInDimensionRuled = elementsInDimension.FindAll(x =>
                    x.Category?.Id?.IntegerValue == ruleCategoryId
                    || getGroupId(x) == ruleGroupId);

                if (elementsInDimensionRuled?.Any() == true)
                {
                    el = elementsInDimensionRuled.FirstOrDefault();

                    if (elementsInDimensionRuled.Count > 2)
                    {
                        el = elementsInDimensionRuled[1];
                    }

                    if (elementsInDimensionRuled.Count > 3)
                    {
                        el = elementsInDimensionRuled[2];
                    }
                }
            }
            catch
            {
            }
        }

        return el;
    }
}
