/*
 * Registers the MySQL Entity Framework services and then the core relational design-time services
 * with the EF Core tooling's service collection, for use when the tools build migrations or
 * scripts.
 */
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.DependencyInjection;
using MySql.EntityFrameworkCore.Extensions;

namespace GALMEZA.TestExecutive.DB.Services
{
    // Migration replacement fix, see https://code-maze.com/efcore-string-length-max-different-from-default/
    class MysqlEntityFrameworkDesignTimeServices : IDesignTimeServices
    {
        public void ConfigureDesignTimeServices(IServiceCollection serviceCollection)
        {
            // Set MySQL specific design-time services
            serviceCollection.AddEntityFrameworkMySQL();
            // Core services are only try-added, so anything the MySQL registration above already
            // put in the collection is kept rather than replaced.
            new EntityFrameworkRelationalDesignServicesBuilder(serviceCollection)
                .TryAddCoreServices();
        }
    }
}
