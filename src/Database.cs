/*
 * Thin wrapper that passes settings from options, a settings object or configuration to
 * DatabaseAbstractBase. It exposes the resulting connection string to the DAL classes in this
 * assembly.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CALLAREL.Common.Modules.Security.Library;

namespace GardeTro.DalAdoFactory
{
    internal class Database : DatabaseAbstractBase
    {
        internal Database(IOptions<DatabaseSettings> databaseSettings)
            : base(databaseSettings.Value)
        {
        }

        internal Database(IDatabaseSettings databaseSettings)
            : base(databaseSettings)
        {
        }

        internal Database(IConfiguration configuration)
            : base(configuration)
        {
        }

        internal string ConnectionString => ConnectionStringBase;
    }
}
