/*
 * Fills a newly built IPKDBContext database with fixed lookup rows: eleven disease models, some
 * with comma-separated synonyms, and ten staining methods, each paired with a color. Deriving from
 * DropCreateDatabaseIfModelChanges means Entity Framework drops and recreates the database
 * whenever the model no longer matches it and then runs Seed. These rows therefore come back after
 * each rebuild, while all other data is lost.
 */
namespace CYNOVIK.Core.IO.Database
{
    using System.Data.Entity;

    public class IPKDBInitializer : DropCreateDatabaseIfModelChanges<IPKDBContext>
    {
        /// <summary>
        /// Runs after the database is created and before the context is used; IPKDBContext
        /// registers this initializer in its constructor.
        /// </summary>
        protected override void Seed(IPKDBContext context)
        {
            base.Seed(context);
            context.DiseaseModels.Add(new DiseaseModel { Name = "ADME" });
            context.DiseaseModels.Add(new DiseaseModel { Name = "ALZ", Synonims="Alzheimer" });
            context.DiseaseModels.Add(new DiseaseModel { Name = "AMP" });
            context.DiseaseModels.Add(new DiseaseModel { Name = "HABI", Synonims="Hospital Acquired Bacterial Infections, Superbacteria" });
            context.DiseaseModels.Add(new DiseaseModel { Name = "HBV", Synonims= "Hepatitis B Virus,Hepatitis B" } );
            context.DiseaseModels.Add(new DiseaseModel { Name = "HCV", Synonims= "Hepatitis C Virus,Hepatitis C" });
            context.DiseaseModels.Add(new DiseaseModel { Name = "HIV", Synonims= "Human Immunodeficiency Virus" });
            context.DiseaseModels.Add(new DiseaseModel { Name = "Influenza" });
            context.DiseaseModels.Add(new DiseaseModel { Name = "Kinetoplastid" });
            context.DiseaseModels.Add(new DiseaseModel { Name = "Leishmaniasis", Synonims= "Leishmaniosis" });
            context.DiseaseModels.Add(new DiseaseModel { Name = "TB", Synonims= "Tuberculosis,MTB" });

            context.Dyes.Add(new StainingMethod { Name = "Cy5", Color="Red" });
            context.Dyes.Add(new StainingMethod { Name = "DAPI", Color="Blue" });
            context.Dyes.Add(new StainingMethod { Name = "DRAQ5", Color="Red" });
            context.Dyes.Add(new StainingMethod { Name = "EBFP", Color="Blue" });
            context.Dyes.Add(new StainingMethod { Name = "ECFP", Color="Cyan" });
            context.Dyes.Add(new StainingMethod { Name = "EGFP", Color="Green" });
            context.Dyes.Add(new StainingMethod { Name = "EYFP", Color="Yellow" });
            context.Dyes.Add(new StainingMethod { Name = "FITC", Color="Green" });
            context.Dyes.Add(new StainingMethod { Name = "Hoechst", Color="Blue" });
            context.Dyes.Add(new StainingMethod { Name = "mCherry", Color="Red" });
            // One SaveChanges commits all twenty-one added rows in a single call.
            context.SaveChanges();
        }
    }
}
