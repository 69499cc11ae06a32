/*
 * Declares delegate signatures for pluggable evolutionary-algorithm steps: population creation,
 * crossing, mutation and evaluation over lists of individuals, plus objective, gradient and
 * second-derivative functions that take a vector c and a point x.
 */
using System.Collections.Generic;

namespace mylib
{

    public delegate List<AbstractIndividual> Crossing(List<AbstractIndividual> popul, EAParameters pars);

    public delegate void Evaluation(List<AbstractIndividual> popul, FitnessFunction fitFunc, out Individual bestInd);

    public delegate bool FitnessComparison(float f1, float f2);

    public delegate float[] GradientFunction(float[] c, float[] x);

    public delegate void Mutation(List<AbstractIndividual> popul, EAParameters pars);

    public delegate float ObjectiveFunction(float[] c, float[] x);

    public delegate Individual[] Operator(Individual[] ind);

    public delegate List<AbstractIndividual> PopulationCreation(EAParameters pars);

    public delegate float[][] SecondDerivative(float[] c, float[] x);
    
}
