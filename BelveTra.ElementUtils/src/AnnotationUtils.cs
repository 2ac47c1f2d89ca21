/*
 * Places annotation symbols and narrows text notes to the smallest width that keeps them as short
 * as they can be. NewAnnotationSymbol delegates to CreateFamilyInstanceUtils and returns null on
 * failure or when the result is not an AnnotationSymbol. FixWidthToFit works by setting Width and
 * reading back the resulting Height.
 */
using System;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Utilities;

// Annotation




namespace BelveTra.ElementUtils
{
    public class AnnotationUtils
    {
        public static AnnotationSymbol NewAnnotationSymbol(Document document, XYZ xyz, AnnotationSymbolType annotationSymbolType, View view)
        {
            AnnotationSymbol op = null;
            try
            {
                op = CreateFamilyInstanceUtils.NewFamilyInstance(document, xyz, annotationSymbolType, view) as AnnotationSymbol;
            }
            catch (Exception ex)
            {

            }
            return op;
        }


        public static void FixWidthToFit(TextNote tn)
        {
            try
            {
                int maxTrialsLimit = 20;
                double initialWidth = tn.Width;
                double initialHeight = tn.Height;

                // Widening to 3.8 times gives the reference height. If the height does not change,
                // the note is already as short as it gets, so the width is restored. With width 1,
                // for example, the note is set to 3.8.
                double newWidth = initialWidth * 3.8;
                tn.Width = newWidth;
                double newHeight = tn.Height;

                if (DoubleUtilities.IsDoublesEqual(newHeight, initialHeight))
                {
                    tn.Width = initialWidth;
                    return;
                }

                bool heightTooLarge = true;

                // A bisection-style search starts at 1.9 with a step of 0.95, halving the step
                // each trial. A note that is too tall widens by the step, and one that is short
                // enough narrows by it.
                double newWidthTrial = newWidth / 2;
                double newWidthTrialDecrement = newWidth / 4;

                for (int i = 0; i < maxTrialsLimit; i++)
                {
                    double newWidthT = newWidthTrial;
                    tn.Width = newWidthT;

                    if (tn.Height > newHeight)
                    {
                        heightTooLarge = true;
                    }
                    else
                    {
                        heightTooLarge = false;
                    }

                    if (heightTooLarge)
                    {
                        newWidthTrial += newWidthTrialDecrement;
                        newWidthTrialDecrement /= 2;
                    }
                    else
                    {
                        newWidthTrial -= newWidthTrialDecrement;
                        newWidthTrialDecrement /= 2;
                    }
                }

                // The twentieth trial may leave the note too tall, so the width grows by 1% at a
                // time, at most 31 times.
                if (tn.Height > newHeight)
                {
                    int trialsCount = 0;
                    while (tn.Height > newHeight && trialsCount <= 30)
                    {
                        trialsCount++;
                        tn.Width = tn.Width * 1.01;
                    }
                }
            }
            catch
            {

            }
        }
    }
}
