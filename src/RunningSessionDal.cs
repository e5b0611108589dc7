/*
 * Reads the list of running sessions by calling one stored procedure and mapping each returned row
 * into a RunningSessionDto. The connection string is resolved once in the constructor from the
 * CSLA application context. Each call to Fetch opens and disposes its own connection, so an
 * instance keeps no open database state between calls.
 */
using Csla.Server;
using GardeTro.Dal;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Csla.Data;

namespace GardeTro.DalAdoFactory
{
    public class RunningSessionDal : ObjectFactory, IRunningSessionDal
    {
        private Database db;
        public RunningSessionDal(Csla.ApplicationContext applicationContext) : base(applicationContext)
        {
            db = new Database(ApplicationContextExtender.GetConnStr(applicationContext));
        }
        public List<RunningSessionDto> Fetch()
        {
            var sessions = new List<RunningSessionDto>();
            using (var cnn = new SqlConnection(db.ConnectionString))
            {
                cnn.Open();
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_r_getRunningSessions";
                    // SafeDataReader turns database NULLs into defaults, so a NULL DisplayName
                    // arrives as an empty string and a NULL SessionNo as 0 rather than throwing.
                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        while (dr.Read())
                        {
                            sessions.Add(new RunningSessionDto
                            {
                                UserId = dr.GetInt32("UserId"),
                                LoginName = dr.GetString("LoginName"),
                                DisplayName = dr.GetString("DisplayName"),
                                IsActive = dr.GetBoolean("IsActive"),
                                SessionNo = dr.GetInt32("SessionNo"),
                                LoggedOn = dr.GetDateTime("LoggedOn"),
                            });
                        }
                    }
                }
            }
            return sessions;
        }
    }
}
