using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace RalteRo.LightningRegistration
{
    /// <summary>
    /// Database-first EF context; the model comes from the EDMX mapping named in the
    /// ReportArchiveContext connection string.
    /// </summary>
    public class ReportArchiveContext : DbContext
    {
        // Your context has been configured to use a 'ReportArchiveContext' connection string from your application's 
        // configuration file (App.config or Web.config).
        // 
        // If you wish to target a different database and/or database provider, modify the 'ReportArchiveContext' 
        // connection string in the application configuration file.
        public ReportArchiveContext()
            : base("name=ReportArchiveContext")
        {
        }

        public ReportArchiveContext(string nameOrConnectionString) : base(nameOrConnectionString) { }

        // Add a DbSet for each entity type that you want to include in your model. For more information 
        // on configuring and using a Code First model, see http://go.microsoft.com/fwlink/?LinkId=390109.

        public virtual DbSet<Reports> Reports { get; set; }
        public virtual DbSet<TrackData> TrackDataSet { get; set; }

        protected override void OnModelCreating(System.Data.Entity.DbModelBuilder modelBuilder)
        {
            // Throwing here makes EF refuse to build the model by Code First, so the context works
            // only with the model metadata in the connection string.
            throw new UnintentionalCodeFirstException();
        }
    }
}
