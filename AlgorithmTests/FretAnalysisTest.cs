/*
 * Declares an MSTest test class with no test methods.
 */
namespace AlgorithmTests
{
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    [TestClass]
    public class FretAnalysisTest
    {
    }
}
