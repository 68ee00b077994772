using System.Linq;
using Microsoft.EntityFrameworkCore;
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.DAL
{
    /// <summary>
    /// SQLite store of the security objects. Every reference between them is loaded with its
    /// entity, so a read always carries its company, module, role, user and provider.
    /// </summary>
    public class DataContext : DbContext
    {
        /// <summary>
        /// Connection string set once at start from ConnectionStrings:Default.
        /// </summary>
        public static string ConnectionString { get; set; }

        public DbSet<secUser> secUsers { get; set; }
        public DbSet<secCompany> secCompanies { get; set; }
        public DbSet<secModule> secModules { get; set; }
        public DbSet<secRole> secRoles { get; set; }
        public DbSet<secUserCompany> secUserCompanies { get; set; }
        public DbSet<secModuleUserCompany> secModuleUserCompanies { get; set; }
        public DbSet<secLoginProvider> secLoginProviders { get; set; }
        public DbSet<secUser_LoginProviders> secUser_LoginProviders { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            foreach (var navigation in modelBuilder.Model.GetEntityTypes().SelectMany(p => p.GetNavigations()).ToList())
            {
                navigation.SetIsEagerLoaded(true);
            }
        }
    }
}
