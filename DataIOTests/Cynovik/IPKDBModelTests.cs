/*
 * Checks the Entity Framework model of the IPKDB context without any database. The model is
 * exported as EDMX and its storage part is searched for table names, key types and foreign-key
 * columns. A query's SQL text is rendered and checked for table and column names.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CYNOVIK.Core.IO.Database;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DataIOTests.Cynovik
{
    [TestClass]
    public class IPKDBModelTests
    {
        // No server here: SQL Server's manifest token is given instead of asked for, and the context's
        // initializer (which would drop and create the database) is switched off.
        private class NoServerConfiguration : DbConfiguration
        {
            public NoServerConfiguration()
            {
                // Giving SQL Server's provider version up front means Entity Framework does not
                // open a connection to ask for it.
                SetManifestTokenResolver(new SqlServer2008Token());
                // A null initializer stops the context from creating or changing a database when
                // it is first used.
                SetDatabaseInitializer<IPKDBContext>(null);
            }
        }

        private class SqlServer2008Token : IManifestTokenResolver
        {
            public string ResolveManifestToken(DbConnection connection)
            {
                return "2008";
            }
        }

        [TestMethod]
        public void IPKDBModelHasItsTablesAndKeys()
        {
            // The configuration must be set before Entity Framework is first used in the process.
            DbConfiguration.SetConfiguration(new NoServerConfiguration());
            XDocument edmx;
            string plateQuery;
            using (IPKDBContext context = new IPKDBContext())
            {
                StringWriter text = new StringWriter();
                using (XmlWriter writer = XmlWriter.Create(text))
                    EdmxWriter.WriteEdmx(context, writer);
                edmx = XDocument.Parse(text.ToString());
                // In Entity Framework 6, ToString on a query returns its SQL text without running
                // it.
                plateQuery = context.Plates.Where(p => p.GID == "G-1").ToString();
            }

            // Matching by LocalName ignores the XML namespaces, which differ between the EDMX
            // sections.
            XElement storage = edmx.Descendants().First(e => e.Name.LocalName == "StorageModels");
            string[] tables = storage.Descendants().Where(e => e.Name.LocalName == "EntitySet")
                .Select(e => (string)e.Attribute("Table")).OrderBy(t => t).ToArray();
            // The storage model is expected to map 26 tables, of which the listed ones must
            // appear.
            Assert.AreEqual(26, tables.Length);
            CollectionAssert.IsSubsetOf(new[] { "Plates", "Wells", "WellSamples", "Reagents", "Projects", "DiseaseModels",
                "StainingMethods", "ScreenPlates", "PlateAcquisitionStainingMethods", "SegmentLabelSets" }, tables);
            XElement wells = storage.Descendants().First(e => e.Name.LocalName == "EntityType" && (string)e.Attribute("Name") == "Well");
            XElement wellId = wells.Elements().First(e => e.Name.LocalName == "Property" && (string)e.Attribute("Name") == "Id");
            // uniqueidentifier is SQL Server's column type for a Guid key.
            Assert.AreEqual("uniqueidentifier", (string)wellId.Attribute("Type"));
            XElement projects = storage.Descendants().First(e => e.Name.LocalName == "EntityType" && (string)e.Attribute("Name") == "Project");
            // Reagent_Id is the column name Entity Framework generates by convention for the
            // project's reagent foreign key.
            Assert.IsTrue(projects.Elements().Any(e => (string)e.Attribute("Name") == "Reagent_Id"));
            StringAssert.Contains(plateQuery, "[dbo].[Plates]");
            StringAssert.Contains(plateQuery, "[GID]");
        }
    }
}
