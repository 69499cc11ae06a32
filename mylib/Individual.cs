/*
 * Represents an individual as a list of float genes that Init fills at random, Clone or Assign
 * copy, Equals compares gene by gene, and ToString prints tab-separated. Clone makes a fresh gene
 * list and a new Fitness built from the old one, while Assign copies the genes but keeps the
 * source's Fitness object.
 */
using System;
using System.Collections.Generic;

namespace mylib
{
	/// <summary>
	/// List based individual representation, preferable for continuous parameters
	/// </summary>
	[Serializable]
    public class Individual : AbstractIndividual
    {
        public object Tag;

		public List<float> Genes
        {
            get { return genes; }
            set { genes = value; }
        }

		List<float> genes = new List<float>();
        public override int Size { get { return genes.Count; } }

		public Individual()
        {
        }

        public Individual(Individual ind)
        {
            Assign(ind);
        }

		/// <summary>
		/// Each gene is drawn uniformly from [min, min + range), so range 2 and min -1 gives values
		/// in [-1, 1).
		/// </summary>
		public virtual void Init(int size, Random rand, float range, float min)
		{
			genes.Clear();
			for (int i = 0; i < size; i++)
				genes.Add((float)(range * rand.NextDouble() + min));
		}

		/// <summary>
        /// initialize the indiviudal from given seed with random noise
		/// </summary>
        public virtual void Init(float[] seed, Random rand)
		{
			genes.Clear();
			for (int i = 0; i < seed.Length; i++)
			{
				// NextDouble gives noise in [0, 1), so genes are only ever shifted upward from the
				// seed.
				double value = seed[i] + rand.NextDouble();
				genes.Add((float)value);
			}
		}

        public virtual bool Equals(Individual ind)
        {
            if (Genes.Count != ind.Genes.Count)
	      return false;
	    for (int i = 0; i < Genes.Count; i++)
	      if (Genes[i] != ind.Genes[i])
	        return false;

	    return true;
        }
		
		public override AbstractIndividual Clone()
		{
			Individual ind = new Individual();
			ind.Fitness = new Fitness(this.Fitness);
			ind.genes = new List<float>();
			foreach (var i in genes)
			{
				ind.genes.Add(i);
			}
			return ind;
		}
		
		/// <summary>
		/// assign an individual to this individual
		/// </summary>
		/// <param name="ind">the assigned individual</param>
		public virtual Individual Assign(Individual ind)
		{			
			// This shares the same Fitness reference as ind, so a later change to one individual's
			// fitness also shows in the other.
			this.Fitness = ind.Fitness;

	    genes.Clear();
			foreach (var i in ind.genes)
			{
				genes.Add(i);
			}
			
			return this;
		}

		public override string ToString()
		{
			return StringUtils.ToString(genes.ToArray(), "\t");
		}
	}
}
