
namespace BelveTra.CommonControls.DTO
{
    public class NamingPart : EntryGuidAndName
    {
        public string Prefix { get; set; }

        public string Suffix { get; set; }

        /// <summary>
        /// Returns the inherited Name, so string conversion shows the part's name rather than the
        /// type name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A name part bound to a parameter object of type T, with numbering options such as Spaces,
    /// StartNr, Letters, SplitBy and the take/remove counts. Identity rests on Parameter alone, not
    /// on any of these options.
    /// </summary>
    public class NumberingPart<T>: NamingPart, System.IEquatable<NumberingPart<T>>
        where T : class
    {


        public int Spaces { get; set; } = 0;
        /// <summary>
        /// Stays 1 unless one of the constructors taking startNr supplies another value.
        /// </summary>
        public int StartNr { get; set; } = 1;

        public bool IsMainCalculatedPart { get; set; }

        public T Parameter { get; set; }
        
        public bool AppendUnits { get; set; }

        public bool Letters { get; set; }

        public string SplitBy { get; set; }

        public int TakeMember { get; set; } = 0;

        public int TakeSymbols { get; set; } = 0;

        public int RemoveSymbols { get; set; } = 0;


        public bool LineBreak { get; set; }

        public NumberingPart()
        {
        }

        public NumberingPart(T parameter)
        {
            Parameter = parameter;
        }

        public NumberingPart(T parameter, string guid) : this(parameter)
        {
            Guid = guid;
        }

        public NumberingPart(T parameter, bool isMainCalculatedPart) : this(parameter)
        {
            IsMainCalculatedPart = isMainCalculatedPart;
        }

        /// <summary>
        /// Sets the numbering fields directly instead of chaining. Each longer constructor below
        /// chains onto the previous one, adding first the split and take/remove options, then
        /// LineBreak, then AppendUnits.
        /// </summary>
        public NumberingPart(T parameter, int spaces, int startNr, string prefix, string suffix, bool letters)
        {
            Parameter = parameter;
            Spaces = spaces;
            Prefix = prefix;
            StartNr = startNr;
            Suffix = suffix;
            Letters = letters;
        }

        public NumberingPart(
            T parameter,
            int spaces, 
            int startNr,
            string prefix,
            string suffix,
            bool letters,
            string splitBy,
            int takeMember, 
            int takeSymbols, 
            int removeSymbols) : this(parameter, spaces, startNr, prefix, suffix, letters)
        {
            SplitBy = splitBy;
            TakeMember = takeMember;
            TakeSymbols = takeSymbols;
            RemoveSymbols = removeSymbols;
        }

        public NumberingPart(
            T parameter,
            int spaces,
            int startNr,
            string prefix,
            string suffix,
            bool letters,
            string splitBy,
            int takeMember,
            int takeSymbols,
            int removeSymbols,
            bool lineBreak) : this(parameter, spaces, startNr, prefix, suffix, letters, splitBy, takeMember, takeSymbols, removeSymbols)
        {
            LineBreak = lineBreak;
        }
        
        public NumberingPart(
            T parameter,
            int spaces,
            int startNr,
            string prefix,
            string suffix,
            bool letters,
            string splitBy,
            int takeMember,
            int takeSymbols,
            int removeSymbols,
            bool lineBreak, 
            bool appendUnits) : this(parameter, spaces, startNr, prefix, suffix, letters, splitBy, takeMember, takeSymbols, removeSymbols, lineBreak)
        {
            AppendUnits = appendUnits;
        }

        public override bool Equals(object obj)
        {
            // A null or non-NumberingPart<T> argument casts to null, which the typed overload
            // treats as unequal.
            return Equals(obj as NumberingPart<T>);
        }

        public bool Equals(NumberingPart<T> other)
        {
            // Compares hash codes only, so two parts count as equal when their Parameter hashes
            // match, even if their prefix, suffix or numbering differ. Two parts with a null
            // Parameter both hash to 0 and are equal. A null other yields a null int?, which never
            // equals an int, so the result is false.
            return GetHashCode() == other?.GetHashCode();
        }

        public override int GetHashCode()
        {
            // Uses 0 for a null Parameter, which keeps this consistent with Equals.
            return Parameter?.GetHashCode() ?? 0;
        }
    }
}
