using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Serilog;

namespace GALMEZA.TestExecutive.DB.Services
{
    // https://stackoverflow.com/questions/64213730/unable-to-access-an-instance-of-mycontext-using-iservicescope-in-net-core-signal
    // https://learn.microsoft.com/en-us/ef/core/cli/dbcontext-creation?tabs=dotnet-core-cli#from-a-design-time-factory
    // https://learn.microsoft.com/cs-cz/dotnet/api/microsoft.entityframeworkcore.design.idesigntimedbcontextfactory-1?view=efcore-7.0
    // The application's service provider will be used to resolve any known services.
    // Then additional services can be added by an implementation of Microsoft.EntityFrameworkCore.Design.IDesignTimeServices in the startup project.
    // The tools must be able to find the designtime factory class. Either use the -Project option to specify the project containing the designtime factory class or use the -StartupProject option to specify a different project from which to load the application and designtime services. 
    // Then change to the folder containing the project that contains both, the context class and the factory class, and execute:
    // dotnet ef migrations script --context TestExecDbContext
    class DesignTimeTestExecDbContext : IDesignTimeDbContextFactory<TestExecDbContext>
    {
        // connection string must be passed using Args, e.g. -Args "{@Conn}"
        public TestExecDbContext CreateDbContext(string[] args)
        {
            // The EF tools call this at design time. The first argument must be the MySQL
            // connection string, and any further arguments are ignored.
            Console.WriteLine("Creating Design Time DB Context, connection string must be passed using Args, e.g. -Args '\"{@Conn}\"'.");
            if (args == null || args.Length == 0)
            {
                // Without a connection string no context can be built, so a null or empty args
                // array fails here.
                throw new ArgumentNullException(nameof(args));
            }

            var connectionString = args[0];

            Console.WriteLine("Connection string has been provided.");
            var optionsBuilder = new DbContextOptionsBuilder<TestExecDbContext>();

            optionsBuilder.UseMySQL(connectionString);

            return new TestExecDbContext(optionsBuilder.Options);
        }
    }
}
