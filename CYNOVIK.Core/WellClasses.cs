/*
 * Five shared WellClass instances: Empty, Negative, Positive, Compound, and Default, which is
 * named "Undefined". They are built once in the static constructor and listed in AllClasses.
 * Lookups by ID or by name return these same objects, so callers can compare by reference, and
 * unknown input yields Default.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;

namespace CYNOVIK.Core
{
    public static class WellClasses
    {
        private const string _positive = "Positive";
        private const string _negative = "Negative";
        private const string _compound = "Compound";
        private const string _empty = "Empty";
        private const string _undefined = "Undefined";

        public static readonly WellClass Empty;
        public static readonly WellClass Negative;
        public static readonly WellClass Positive;
        public static readonly WellClass Compound;
        public static readonly WellClass Default;
        
        /// <summary>
        /// Listed in the order Empty, Negative, Positive, Compound, Default. The list itself stays
        /// mutable.
        /// </summary>
        public static readonly ICollection<WellClass> AllClasses;

        /// <summary>
        /// Runs once before the first use of any member. The readonly fields can be assigned only
        /// here.
        /// </summary>
        static WellClasses()
        {
            Empty = new WellClass() { Name = _empty, Description = "Empty Well", Color = Colors.Transparent };
            Negative = new WellClass() { Name = _negative, Description = "Negative Control", Color = Colors.Crimson };
            Positive = new WellClass() { Name = _positive, Description = "Positive Control", Color = Colors.RoyalBlue };
            Compound = new WellClass() { Name = _compound, Description = "Experimental Molecule", Color = Colors.SeaGreen };
            // The name "Undefined" is also what GetWellClassByName falls back to.
            Default = new WellClass() { Name = _undefined, Description = _undefined, Color = Colors.SlateGray };

            AllClasses = new List<WellClass>();
            AllClasses.Add(Empty);
            AllClasses.Add(Negative);
            AllClasses.Add(Positive);
            AllClasses.Add(Compound);
            AllClasses.Add(Default);
        }

        #region Overload Well Class

        /// <summary>
        /// Maps -1 to Empty, 0 to Negative, 1 to Positive and 2 to Compound, and any other number,
        /// such as 3 or -2, to Default. These numbers are not the WellClass.ID values, which stay
        /// 0.
        /// </summary>
        public static WellClass GetWellClassByID(int id)
        {
            switch (id)
            {
                case -1: return Empty;
                case 0: return Negative;
                case 1: return Positive;
                case 2: return Compound;
                default: return Default;
            }
        }

        /// <summary>
        /// The match is case-sensitive, so "positive" returns Default, and "Undefined" reaches
        /// Default through the default branch.
        /// </summary>
        public static WellClass GetWellClassByName(string name)
        {
            switch (name)
            {
                case _positive: return Positive;
                case _negative: return Negative;
                case _compound: return Compound;
                case _empty: return Empty;
                default: return Default;
            }
        }

        #endregion
    }
}
