using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CALLAREL.Common.Modules.Security.Library;
using GardeTro.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace GardeTro.DalAdoFactory.Tests
{
    /// <summary>
    /// A fresh PostgreSQL database loaded from db/, the SQL Server stand-in on a free loopback port,
    /// and the container that the library's caller builds: AddCALLARELDalCore, a CSLA
    /// ApplicationContext carrying the branch's connection, and the central DatabaseSettings.
    /// </summary>
    public class DalFixture : IDisposable
    {
        public const int PostgresPort = 55432;
        public const string Database = "gardetro_tests";
        public const string Role = "gardetro";
        public const string Password = "gardetro-example";
        public static readonly Guid BranchGuid = Guid.Parse("6f1c2a9e-3b4d-4e5f-8a7b-9c0d1e2f3a4b");
        /// <summary>
        /// Stored as the branch's securitypincode, so the security-pin lookup succeeds only for
        /// these bytes.
        /// </summary>
        public static readonly byte[] Pin = { 4, 2, 4, 2 };

        private readonly string _socketDir;
        private readonly TcpListener _listener;
        public ServiceProvider Provider { get; }
        public int Port { get; }

        public DalFixture()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "db", "schema.sql"))) root = Path.GetDirectoryName(root);
            var start = Process.Start(new ProcessStartInfo("bash", new[] { Path.Combine(root, "db", "start-postgres.sh"), PostgresPort.ToString() })
            {
                RedirectStandardOutput = true
            });
            // The script's trimmed output is the socket directory that ExecAs uses as Host. The
            // output is read to the end before WaitForExit, so a full output pipe cannot stall the
            // script.
            _socketDir = start.StandardOutput.ReadToEnd().Trim();
            start.WaitForExit();

            // FORCE ends leftover sessions from an earlier run so the drop cannot fail. The DO
            // block swallows duplicate_object so a rerun keeps the existing role. The role must
            // exist before CREATE DATABASE names it as owner.
            ExecAs("postgres", null, $"DROP DATABASE IF EXISTS {Database} WITH (FORCE)");
            ExecAs("postgres", null, $"DO $$ BEGIN CREATE ROLE {Role} LOGIN; EXCEPTION WHEN duplicate_object THEN NULL; END $$");
            ExecAs("postgres", null, $"ALTER ROLE {Role} PASSWORD '{Password}'");
            ExecAs("postgres", null, $"CREATE DATABASE {Database} OWNER {Role}");
            // The schema is loaded as the role, not as postgres, so the role owns the tables it
            // later writes to.
            Exec(File.ReadAllText(Path.Combine(root, "db", "schema.sql")));

            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            // Port 0 lets the OS choose a free port, and the chosen one is read back from the
            // bound endpoint.
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            // The returned task is discarded, so the server keeps serving in the background until
            // Dispose stops the listener.
            _ = SqlServer.TdsServer.RunAsync(_listener, "127.0.0.1", PostgresPort);

            Exec("INSERT INTO dbo.branch (branchguid, branchname, menulevels, branchimagepath, branchimagename, displaybranchimage, " +
                "currencysymbol, companyfilepath, menufilename, varbase, varcat, varprivate, vartoken, securitypincode) " +
                "VALUES ($1, 'Main street', '2', '/img/', 'logo.png', 'Y', '€', '/srv/company/', 'menu.json', $2, $3, $4, $5, $6)",
                BranchGuid, $"127.0.0.1,{Port}", Database, Role, Password, Pin);
            // The kitchens name branch 1, which holds only because the branch above is the first
            // row of a freshly created database.
            Exec("INSERT INTO dbo.kitchen (branchid, kitchendescriptshort) VALUES (1, 'Grill'), (1, 'Bar')");
            Exec("INSERT INTO int_uset.rolelevel VALUES (1, 'Administrator'), (2, 'Staff')");
            Exec("INSERT INTO int_uset.menus VALUES ('M1', NULL, 'Admin', '/admin', true, 1, 'cog', 1), " +
                "('M2', 'M1', 'Users', '/admin/users', false, 2, 'user', 2), ('M3', 'M1', 'Roles', '/admin/roles', false, 1, 'key', 2)");

            var applicationContext = new Csla.ApplicationContext();
            applicationContext.ClientContext["VarBase"] = $"127.0.0.1,{Port}";
            applicationContext.ClientContext["VarCat"] = Database;
            applicationContext.ClientContext["VarPrivate"] = Role;
            applicationContext.ClientContext["VarToken"] = Password;
            applicationContext.ClientContext["BranchGuid"] = BranchGuid;
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["DatabaseSettings:VerBase"] = $"127.0.0.1,{Port}",
                ["DatabaseSettings:VerCat"] = Database,
                ["DatabaseSettings:VerPrivate"] = Role,
                ["DatabaseSettings:VerToken"] = Password,
            }).Build();
            var services = new ServiceCollection();
            services.AddSingleton(applicationContext);
            services.AddSingleton<IConfiguration>(configuration);
            services.AddCALLARELDalCore();
            Provider = services.BuildServiceProvider();
        }

        public T Get<T>() => Provider.GetRequiredService<T>();

        /// <summary>
        /// Runs SQL on the test database (or, as postgres, on the server) through the local socket.
        /// </summary>
        public void Exec(string sql, params object[] values) => ExecAs(Role, Database, sql, values);

        /// <summary>
        /// A null database falls back to the postgres maintenance database. Pooling=false closes
        /// each connection for real after the call. Unnamed parameters bind to $1, $2 and so on in
        /// the order of values.
        /// </summary>
        private void ExecAs(string user, string database, string sql, params object[] values)
        {
            using var connection = new NpgsqlConnection($"Host={_socketDir};Port={PostgresPort};Username={user};Database={database ?? "postgres"};Pooling=false");
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            foreach (var value in values) command.Parameters.Add(new NpgsqlParameter { Value = value });
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// The PostgreSQL server itself is left running; the next fixture drops and recreates the
        /// database.
        /// </summary>
        public void Dispose()
        {
            Provider.Dispose();
            _listener.Stop();
        }
    }
}
