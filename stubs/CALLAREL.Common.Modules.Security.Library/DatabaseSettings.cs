// Stand-in for the membership library's database settings and the base class that turns them
// into a SQL Server connection string.
using Microsoft.Extensions.Configuration;

namespace CALLAREL.Common.Modules.Security.Library
{
    public interface IDatabaseSettings
    {
        string VerBase { get; }
        string VerCat { get; }
        string VerPrivate { get; }
        string VerToken { get; }
    }

    public class DatabaseSettings : IDatabaseSettings
    {
        public string VerBase { get; set; }
        public string VerCat { get; set; }
        public string VerPrivate { get; set; }
        public string VerToken { get; set; }
    }

    public abstract class DatabaseAbstractBase
    {
        protected DatabaseAbstractBase(IDatabaseSettings databaseSettings)
        {
            ConnectionStringBase = $"Data Source={databaseSettings.VerBase};Initial Catalog={databaseSettings.VerCat};User ID={databaseSettings.VerPrivate};Password={databaseSettings.VerToken}";
        }

        /// <summary>
        /// Reads the settings from the DatabaseSettings section.
        /// </summary>
        protected DatabaseAbstractBase(IConfiguration configuration)
            : this(new DatabaseSettings
            {
                VerBase = configuration["DatabaseSettings:VerBase"],
                VerCat = configuration["DatabaseSettings:VerCat"],
                VerPrivate = configuration["DatabaseSettings:VerPrivate"],
                VerToken = configuration["DatabaseSettings:VerToken"],
            })
        {
        }

        protected string ConnectionStringBase { get; }
    }
}
