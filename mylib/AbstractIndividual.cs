namespace mylib
{
	/// <summary>
	/// abstract base class for all possible representations of individuals
	/// </summary>
	public abstract class AbstractIndividual
	{
        public abstract int Size
        {
            get;
        }

        // Age of the individual
        public int Age { get; set; }

        // Fitness of the individual
        public Fitness Fitness { get; set; }

        /// <summary>
        /// initialize the fitness
        /// </summary>
        protected AbstractIndividual()
        {
            // Every individual starts with a non-null Fitness, so subclasses need not create one.
            this.Fitness = new Fitness();
        }

		/// <summary>
		/// Returns the base type, so callers cast back to the concrete representation.
		/// </summary>
		public abstract AbstractIndividual Clone();
    }
}
