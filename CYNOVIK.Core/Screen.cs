/*
 * Describes a screening project: disease and cellular models, plate format, seeding, infection and
 * compound settings, protocol and reagent-set text, and one staining method name for each channel
 * from 0 to 4. It links to its plates, reagents and groups.
 */
using System;
using System.Collections.Generic;

namespace CYNOVIK.Core
{
    public class Screen
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string DiseaseModel { get; set; }
        public string PlateFormat { get; set; }
        public string CellularModel { get; set; }
        public double SeedingCellsNumber { get; set; }
        public string InfectiousStrain { get; set; }
        public string CompoundType { get; set; }
        /// <summary>
        /// Kept as text, so the hours are not parsed or checked here.
        /// </summary>
        public string CompoundIncubationHours { get; set; }
        public string Channel0_StainingMethod { get; set; }
        public string Channel1_StainingMethod { get; set; }
        public string Channel2_StainingMethod { get; set; }
        public string Channel3_StainingMethod { get; set; }
        public string Channel4_StainingMethod { get; set; }
        public string Description { get; set; }
        public string ProtocolDescription { get; set; }
        public string ProtocolIdentifier { get; set; }
        public string Type { get; set; }
        public virtual ICollection<Plate> Plates { get; set; }
        public virtual ICollection<Reagent> Reagents { get; set; }
        public string ReagentSetIdentifier { get; set; }
        public string ReagentSetDescription { get; set; }
        public virtual ICollection<Group> Group { get; set; }
    }
}
