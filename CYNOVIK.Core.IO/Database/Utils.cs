/*
 * Copies per-well layout and results between the in-memory Core.Plate and the stored
 * Database.Plate, pairing wells purely by list position.
 */
namespace CYNOVIK.Core.IO.Database
{
    using System;

    internal class Utils
    {
        public static void CopyLayout(Database.Plate dstPlate, Core.Plate srcPlate)
        {
            // Loops over the destination's wells, so the source needs at least as many wells in
            // the same order; only the first reagent slot is filled.
            for(int i =0 ; i < dstPlate.Wells.Count; i++)
            {
                var dstWell = dstPlate.Wells[i];
                var srcWell = srcPlate.Wells[i];
                dstWell.Reagent1 = srcWell.Reagent.Name;
                dstWell.Concentration1 = srcWell.Reagent.Concentration;
                dstWell.Status = srcWell.Status.Name;
            }
        }

        public static void CopyLayout(Core.Plate dstPlate, Database.Plate srcPlate)
        {
            for (int i = 0; i < dstPlate.Wells.Count; i++)
            {                
                var dstWell = dstPlate.Wells[i];
                var srcWell = srcPlate.Wells[i];
                dstWell.Reagent = new Core.Reagent() { Concentration = srcWell.Concentration1, Name = srcWell.Reagent1 };
                dstWell.Status = WellClasses.GetWellClassByName(srcWell.Status);
            }
        }

        public static void CopyResults(Core.Plate dstPlate, Database.Plate srcPlate)
        {
            for (int i = 0; i < dstPlate.Wells.Count; i++)
            {
                var dstWell = dstPlate.Wells[i];
                Database.Well srcWell = srcPlate.Wells[i];

                if (srcWell.Results == null || srcWell.Results.Count == 0) continue;
                Database.WellResult latest = srcWell.Results[0];

                // Keeps the result with the latest CreationDate, and only a strictly later date
                // replaces it, so with creation times 3, 5, 5 the entry at index 1 wins.
                for (int j = 1; j < srcWell.Results.Count; j++)
                {
                    if (latest.CreationDate.CompareTo(srcWell.Results[j].CreationDate) < 0)
                        latest = srcWell.Results[j];
                }

                // The newest result's Data bytes are parsed as lines split on commas.
                var res = CsvFileReader.Read(latest.Data);
            }
        }

    }
}
