/*
 * Turns text marked with <b> tags into WPF inlines, alternating plain Run and Bold.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public class LocalizationUtils
    {
        public static List<Inline> GetInlinesList(string formatedText)
        {
            List<Inline> inls = new List<Inline>();
            bool addBold = false;
            var resRun = formatedText.Split(new string[] { "<b>", "</b>" }, StringSplitOptions.None);

            foreach (var item in resRun)
            {
                if (addBold)
                {
                    inls.Add(new Bold(new Run(item)));
                }
                else
                {
                    inls.Add(new Run(item));
                }
                // The split pieces alternate between plain and bold, so "a <b>b</b> c" yields Run,
                // Bold, Run. Text that starts with a tag begins with an empty Run.
                addBold = !addBold;
            }

            return inls;
        }
    }
}
