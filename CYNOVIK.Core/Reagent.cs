/*
 * Reagent record with an ID, a name, a description, a numeric concentration and a separate
 * identifier string.
 */
namespace CYNOVIK.Core
{
    public class Reagent
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public double Concentration { get; set; }
        public string ReagentIdentifier { get; set; }
    }
}
