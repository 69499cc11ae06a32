/*
 * Minimizes a fitness function over real-valued parameter vectors with either of two evolutionary
 * strategies that share one loop. Evolve builds a first population from the start vector,
 * evaluates it, and then, for the set number of generations, asks a strategy delegate for the next
 * population and evaluates that. The best individual of the last evaluation is returned. Both
 * strategies put a clone of the current best first and clamp every new individual to the fitting
 * bounds or the gene range. The lowest fitness ranks best.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mylib;


namespace Algorithms
{
    /// <summary>
    /// Evolutionary fitting of model parameters; the fitness function is minimized
    /// </summary>
    public class Fitting
    {
        /// <summary>
        /// Estimation of distribution algorithm: genes are sampled from normal distributions estimated on the better half of the population
        /// </summary>
        /// <returns>best parameter vector</returns>
        public static float[] EDAFitting(EAParameters pars, PopulationCreation creation, Evaluation evaluation,
            FitnessFunction fitness, float[] start, Utils.FittingParams fitPars)
        {
            return Evolve(pars, evaluation, fitness, start, (popul, best) =>
            {
                // Sorting is ascending by fitness, so this keeps the lower half; with 11
                // individuals, 11 / 2 = 5 are kept.
                List<Individual> selected = popul.OrderBy(Rank).Take(popul.Count / 2).Cast<Individual>().ToList();
                // The best individual is carried over unchanged, so the best fitness found can
                // only stay or improve if the fitness function gives the same value for the same
                // genes.
                List<AbstractIndividual> next = new List<AbstractIndividual> { best.Clone() };
                while (next.Count < pars.PopulationSize)
                {
                    Individual ind = new Individual();
                    for (int j = 0; j < best.Size; ++j)
                    {
                        // Gene j of the new individual is drawn from a normal distribution with
                        // the mean and standard deviation of gene j over the selected half.
                        float[] genes = selected.Select(s => s.Genes[j]).ToArray();
                        ind.Genes.Add(NumericUtils.GaussianRNG(genes.Average(), Statistics.StdDev(genes)));
                    }
                    Clamp(ind, pars, fitPars);
                    next.Add(ind);
                }
                return next;
            });
        }

        /// <summary>
        /// Real coded genetic algorithm: tournament selection, arithmetic crossover, gaussian mutation and elitism
        /// </summary>
        /// <returns>best parameter vector</returns>
        public static float[] RCGAFitting(EAParameters pars, PopulationCreation creation, Evaluation evaluation,
            FitnessFunction fitness, float[] start, Utils.FittingParams fitPars)
        {
            return Evolve(pars, evaluation, fitness, start, (popul, best) =>
            {
                List<AbstractIndividual> next = new List<AbstractIndividual> { best.Clone() };
                while (next.Count < pars.PopulationSize)
                {
                    List<Individual> parents = new List<Individual>();
                    for (int p = 0; p < pars.ParentsNumber; ++p)
                    {
                        // Tournament selection draws TournamentSize members at random, with
                        // repeats allowed, and keeps the one with the lowest fitness.
                        parents.Add(Enumerable.Range(0, pars.TournamentSize)
                            .Select(t => (Individual)popul[pars.RNG.Next(popul.Count)]).OrderBy(Rank).First());
                    }
                    // The loop stops as soon as the population is full, so the last round may add
                    // fewer than OffspringNumber children.
                    for (int o = 0; o < pars.OffspringNumber && next.Count < pars.PopulationSize; ++o)
                    {
                        Individual child = (Individual)parents[o % parents.Count].Clone();
                        // Parents pair cyclically: with two parents, child 0 mixes parents 0 and
                        // 1, and child 1 mixes parents 1 and 0.
                        Individual mate = parents[(o + 1) % parents.Count];
                        // A single blend weight serves every crossed gene of this child, for
                        // example a = 0.25 turns genes 4 and 8 into 0.25 * 4 + 0.75 * 8 = 7.
                        float a = (float)pars.RNG.NextDouble();
                        for (int j = 0; j < child.Size; ++j)
                        {
                            if (pars.RNG.NextDouble() < pars.XRate)
                                child.Genes[j] = a * child.Genes[j] + (1 - a) * mate.Genes[j];
                            if (pars.RNG.NextDouble() < pars.MRate)
                                child.Genes[j] += NumericUtils.GaussianRNG(0, pars.MutationStep * Math.Abs(child.Genes[j]));
                        }
                        Clamp(child, pars, fitPars);
                        next.Add(child);
                    }
                }
                return next;
            });
        }

        private static float[] Evolve(EAParameters pars, Evaluation evaluation, FitnessFunction fitness,
            float[] start, Func<List<AbstractIndividual>, Individual, List<AbstractIndividual>> nextGeneration)
        {
            // When the caller passes no evaluation delegate, the default one below is used.
            evaluation = evaluation ?? Evaluate;
            List<AbstractIndividual> popul = CreateFirst(pars, start);
            Individual best;
            // The first population must be scored before the loop, because the strategies rank by
            // Fitness.Value and start from best.
            evaluation(popul, fitness, out best);
            for (int g = 0; g < pars.GenerationsNumber; ++g)
            {
                popul = nextGeneration(popul, best);
                // New individuals carry no computed fitness until this call, so evaluation must
                // follow every generation before the next ranking.
                evaluation(popul, fitness, out best);
            }
            return best.Genes.ToArray();
        }

        private static List<AbstractIndividual> CreateFirst(EAParameters pars, float[] start)
        {
            List<AbstractIndividual> popul = new List<AbstractIndividual>();
            Individual seed = new Individual();
            // The start vector itself is the first member and is not clamped; the other members
            // are initialized around it.
            seed.Genes.AddRange(start);
            popul.Add(seed);
            while (popul.Count < pars.PopulationSize)
            {
                Individual ind = new Individual();
                ind.Init(start, pars.RNG);
                popul.Add(ind);
            }
            return popul;
        }

        private static void Evaluate(List<AbstractIndividual> popul, FitnessFunction fitFunc, out Individual bestInd)
        {
            foreach (Individual ind in popul)
                ind.Fitness = fitFunc.Compute(ind.Genes.ToArray());
            // OrderBy is stable, so among equal fitnesses the earliest individual in the list
            // becomes best.
            bestInd = (Individual)popul.OrderBy(Rank).First();
        }

        private static float Rank(AbstractIndividual ind)
        {
            return ind.Fitness.Value;
        }

        private static void Clamp(Individual ind, EAParameters pars, Utils.FittingParams fitPars)
        {
            for (int j = 0; j < ind.Size; ++j)
            {
                // Per-gene bounds win when present; otherwise a positive GeneValueRange clamps to
                // [MinGeneValue, MinGeneValue + GeneValueRange], e.g. minimum 0 and range 10 turn
                // 12 into 10. Without either, genes stay unchanged.
                if (fitPars.BoundaryLow != null)
                    ind.Genes[j] = Math.Max(fitPars.BoundaryLow[j], Math.Min(fitPars.BoundaryHigh[j], ind.Genes[j]));
                else if (pars.GeneValueRange > 0)
                    ind.Genes[j] = Math.Max(pars.MinGeneValue, Math.Min(pars.MinGeneValue + pars.GeneValueRange, ind.Genes[j]));
            }
        }
    }
}
