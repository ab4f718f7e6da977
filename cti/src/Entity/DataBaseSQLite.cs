/*
 * Entity Framework context over four sets of named records, configured by the connection string
 * named DataBaseSQLite.
 */
namespace cti.Entity
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;


public class DataBaseSQLite : DbContext
{
    public DataBaseSQLite()
        : base("name=DataBaseSQLite")
    {
    }

    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
        // Throwing here refuses code-first model building, so the mapping must come from that
        // connection string's metadata.
        throw new UnintentionalCodeFirstException();
    }

    public virtual DbSet<image> image { get; set; }

    public virtual DbSet<language> language { get; set; }

    public virtual DbSet<style> style { get; set; }

    public virtual DbSet<user_param> user_param { get; set; }
}

}
