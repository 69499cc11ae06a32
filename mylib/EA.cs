/*
 * Holds the settings of one evolutionary algorithm run as serializable auto-properties: population
 * and individual sizes, selection, mutation and crossover rates, gene bounds, stopping and age
 * limits, a random generator and an optional seed individual.
 */
using System;
using System.Collections.Generic;

namespace mylib
{
    [Serializable]
    // an interfejs for EA parameters -- need to be there
    public class EAParameters
    {
        public int GenerationsNumber { get; set; }

        public int IndividualSize { get; set; }     // number of genes

        public int PopulationSize { get; set; }

        public int TournamentSize { get; set; }

        public float MinGeneValue {get; set;}

        public float GeneValueRange {get; set;}
        
        public float MRate { get; set; }

        public float MutationStep { get; set; }

        public float XRate { get; set; }

        public float StopFitness { get; set; }       
        
        public System.Random RNG { get; set; }

        public int AgeLimit { get; set; }

        public int ParentsNumber { get; set; }

        public int OffspringNumber { get; set; }

        public float[] SeedIndividual { get; set; }

        /// <summary>
        /// Produces one "label:\tvalue" line per scalar setting, in declaration order; RNG and
        /// SeedIndividual are not included.
        /// </summary>
        public List<string> ToStrings()
        {
            List<string> ret = new List<string>();

            ret.Add("Generations number:\t" + GenerationsNumber);
            ret.Add("Genes count:\t" + IndividualSize);
            ret.Add("Population size:\t" + PopulationSize);
            ret.Add("Tournament size:\t" + TournamentSize);
            ret.Add("Min gene value:\t" + MinGeneValue);
            ret.Add("Gene value range:\t" + GeneValueRange);
            ret.Add("Mutation rate:\t" + MRate);
            ret.Add("Mutation step:\t" + MutationStep);
            ret.Add("Crossover rate:\t" + XRate);
            ret.Add("Stop fitness:\t" + StopFitness);
            ret.Add("Age limit:\t" + AgeLimit);
            ret.Add("Parents number:\t" + ParentsNumber);
            ret.Add("Offsprings number:\t" + OffspringNumber);

            return ret;

            }
    }
}
