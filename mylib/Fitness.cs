using System;
using System.Collections.Generic;
using System.IO;

namespace mylib
{
    // base fitness function
    public abstract class FitnessFunction
    {
        public abstract Fitness Compute(float[] v);
    }

    // base interface for values carried between evolutionary algorithms, in multiobjective cases Extra can be used to store values of successive objectives,
    // order is set by optimization task implementation, in case of multiobjective comparison and two equal values of first objective 
    // the Extra is iterated untill an inequality is found
    // values wchich minimize the objective can be promoted during comparison (and as always careful with math)
    [Serializable]
    public class Fitness
    {
        public float Value { get; set; }
        public List<float> Extra { get; set; }

        public Fitness() 
        {
            // Extra is never null after construction, so comparisons and Print can read
            // Extra.Count without a check.
            Extra = new List<float>();
        }

        public Fitness(Fitness argFitness)
        {
            Assign(argFitness);
        }

        public Fitness(float val)
        {
            Value = val;
            Extra = new List<float>();
        }

        public Fitness Clone()
        {
            return new Fitness(this);
        }

        /// <summary>
        /// Extra is copied into a new list, so a clone can change its objectives without touching
        /// the source.
        /// </summary>
        public Fitness Assign(Fitness argFitness)
        {
            Value = argFitness.Value;
            Extra = new List<float>(argFitness.Extra);
            return this;
        }

        /// <summary>
        /// Clears the existing Extra list in place, leaving a single-objective value.
        /// </summary>
        public Fitness Assign(float argD)
        {
            Value = argD;
            Extra.Clear();
            return this;
        }

        /// <summary>
        /// The result has arg1.Extra.Count entries, so arg2.Extra must be at least that long or
        /// indexing throws. Example: 5 [2][3] minus 1 [1][1] gives 4 [1][2].
        /// </summary>
        public static Fitness operator -(Fitness arg1, Fitness arg2)
        {
            Fitness ret = new Fitness();

            ret.Value = arg1.Value - arg2.Value;
            int vsize = arg1.Extra.Count;
            ret.Extra = new List<float>(vsize);

            for (int i = 0; i < vsize; i++)
                ret.Extra.Add(arg1.Extra[i] - arg2.Extra[i]);

            return ret;
        }


        // fitness equals other fitness only if all values carried are equal
        // for case of singleobjective, this is useless
        public bool Equals(Fitness fit)
        {
            // Extra lists of different length are never equal, even when Value matches.
            if (Extra.Count != fit.Extra.Count) return false;

            for (int i = 0, vsize = Extra.Count; i < vsize; ++i)
                if (Extra[i] != fit.Extra[i]) return false;

            return Value == fit.Value;
        }

        public void Clear()
        {
            Value = 0.0f;
            Extra.Clear();
        }

        public void Print(TextWriter writer)
        {
            // Writes the same text as ToString, e.g. "1.5 [2][3]" for Value 1.5 with Extra 2 and
            // 3.
            string str = this.Value.ToString();

            if (Extra.Count > 0)
            {
                str += " ";
                foreach (float val in Extra)
                    str += "[" + val + "]";
            }

            writer.Write(str);
        }

        public override String ToString()
        {
            string str = this.Value.ToString();

            if (Extra.Count > 0)
            {
                str += " ";
                foreach(float val in Extra)
                    str += "[" + val + "]";
            }

            return str;
        }
    }

    public class FitnessComparator
    {
        /// <summary>
        /// Static, so this setting applies to every comparison in the process.
        /// </summary>
        public static bool MinimizeFitness { get; set; }

        static FitnessComparator() { }

        static bool multiObj; 
        public static bool Multiobjective 
        { 
            get {return multiObj; }
            set { multiObj = value; }
        }

        /// <summary>
        /// Ties return false in both directions, so IsWorse and IsBetter can both be false for one
        /// pair.
        /// </summary>
        public static bool IsWorse(Fitness f1, Fitness f2)
        {
            if (!multiObj)
            {
                if (!MinimizeFitness)
                    // maximize
                    return f1.Value < f2.Value;
                else
                    // minimize
                    return f1.Value > f2.Value;
            }
            else
            {
                return IsWorseMultiobjective(f1, f2);
            }
        }

        /// <summary>
        /// Lexicographic: Value decides first, then the first differing Extra, all in the direction
        /// set by MinimizeFitness. Example when maximizing: 1 [2][5] against 1 [2][3] differs at
        /// index 1, and 5 &lt; 3 is false, so f1 is not worse. If f2.Extra is shorter than f1.Extra
        /// and the earlier entries are equal, indexing throws.
        /// </summary>
        public static bool IsWorseMultiobjective(Fitness f1, Fitness f2)
        {
            // one hopes that both f1 and f2 have the same Extra.Count
            int vsize = f1.Extra.Count;
            int idx = 0;

            // Goes through the float overload, so Value uses the same direction as the Extra
            // entries.
            if (f1.Value != f2.Value)
                return IsWorse(f1.Value, f2.Value);

            // find the first incomparable objective, by now all Extra objectives of first check are equal
            for (; idx < vsize && f1.Extra[idx] == f2.Extra[idx]; ++idx) ;

            // we found the pair of Extra's
            if (idx < vsize)
            {
                if (!MinimizeFitness)
                    // maximize
                    return f1.Extra[idx] < f2.Extra[idx];
                else
                    // minimize
                    return f1.Extra[idx] > f2.Extra[idx];
            }
            else
            {
                // all extras seem equal, i.e. neither f1 nor f2 is 'worse' than each other
                return false;
            }
        }

        public static bool IsBetter(Fitness f1, Fitness f2)
        {
            if (!multiObj)
            {
                if (!MinimizeFitness)
                    // maximize
                    return f1.Value > f2.Value;
                else
                    // minimize
                    return f1.Value < f2.Value;
            }
            else
            {
                return IsBetterMultiobjective(f1, f2);
            }
        }

        public static bool IsBetterMultiobjective(Fitness f1, Fitness f2)
        {
            // as in is worse version above
            // one hopes that both f1 and f2 have the same Extra.Count
            int vsize = f1.Extra.Count;
            int idx = 0;

            if (f1.Value != f2.Value)
                return IsBetter(f1.Value, f2.Value);

            // find the first incomparable objective, by now all before objectives are equal
            for (; idx < vsize && f1.Extra[idx] == f2.Extra[idx]; ++idx) ;
            
            // we found the pair of Extra's
            if (idx < vsize)
            {
                if (!MinimizeFitness)
                    // maximize
                    return f1.Extra[idx] > f2.Extra[idx];
                else
                    // minimize
                    return f1.Extra[idx] < f2.Extra[idx];
            }
            else
            {
                // all extras seem equal, i.e., neither f1 nor f2 is 'worse' than each other
                return false;
            }
        }

        /// <summary>
        /// These overloads ignore Multiobjective and compare only Value.
        /// </summary>
        public static bool IsWorse(Fitness f1, float f2)
        {
            if (!MinimizeFitness)
                return f1.Value < f2;
            else
                return f1.Value > f2;
        }

        public static bool IsWorse(float f1, float f2)
        {
            if (!MinimizeFitness)
                return f1 < f2;
            else
                return f1 > f2;
        }

        public static bool IsBetter(Fitness f1, float f2)
        {
            if (!MinimizeFitness)
                return f1.Value > f2;
            else
                return f1.Value < f2;
        }

        public static bool IsBetter(float f1, float f2)
        {
            if (!MinimizeFitness)
                return f1 > f2;
            else
                return f1 < f2;
        }
    }
}
