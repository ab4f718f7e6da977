/*
 * Second Entity Framework context, bound to the mainEntities connection string and exposing only
 * the bookmark set.
 */
namespace cti.Entity
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;


public class mainEntities : DbContext
{
    public mainEntities()
        : base("name=mainEntities")
    {
    }

    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
        // Code-first model building is refused here, as in the other context.
        throw new UnintentionalCodeFirstException();
    }

    public virtual DbSet<bookmark> bookmark { get; set; }
}

}
