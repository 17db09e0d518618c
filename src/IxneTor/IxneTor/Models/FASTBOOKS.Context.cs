/*
 * A database-first Entity Framework context bound to the FASTBOOKSEntities connection string.
 * OnModelCreating throws, so the model must come from the EDMX metadata rather than Code First.
 */
namespace IxneTor
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class FASTBOOKSEntities : DbContext
    {
        public FASTBOOKSEntities()
            : base("name=FASTBOOKSEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<Tbl_Libros> Tbl_Libros { get; set; }
    }
}
