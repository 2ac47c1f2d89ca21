using System;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config
{
    /// <summary>
    /// The parts a mark is built from, in order.
    /// </summary>
    [Serializable]
    public class SMMark : List<SMMarkPart>
    {
        public void FixAndRemoveNonAvailable(SMParameters available)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                var found = available.Find(x => x == this[i].Parameter);
                if (found == null)
                    RemoveAt(i);
                else
                    this[i].Parameter = found;
            }
        }
    }

    /// <summary>
    /// One part of a mark: a parameter value with its prefix and suffix and how it is written.
    /// </summary>
    [Serializable]
    public class SMMarkPart
    {
        public SMParameter Parameter;
        public int Spaces;
        public int StartNr = 1;
        public string Prefix = "";
        public string Suffix = "";
        public bool Letters;
        public string SplitBy = "";
        public int TakeMember;
        public int TakeSymbols;
        public int RemoveSymbols;

        public SMMarkPart()
        {
        }

        public SMMarkPart(SMParameter parameter, int spaces, int startNr, string prefix, string suffix, bool letters,
            string splitBy, int takeMember, int takeSymbols, int removeSymbols)
        {
            Parameter = parameter;
            Spaces = spaces;
            StartNr = startNr;
            Prefix = prefix;
            Suffix = suffix;
            Letters = letters;
            SplitBy = splitBy;
            TakeMember = takeMember;
            TakeSymbols = takeSymbols;
            RemoveSymbols = removeSymbols;
        }

        /// <summary>
        /// A part whose parameter may hold letters and digits is turned into a number by the parameter's converter.
        /// </summary>
        public bool ConversionToIntNeeded()
        {
            return Parameter.ModifyOption == SMParameter.ParameterModificationOption.EnableLettersAndDigits
                && Parameter.ValueToIntConverter != null;
        }
    }
}
