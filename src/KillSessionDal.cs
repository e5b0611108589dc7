/*
 * Ends a login's running session by passing its name to a stored procedure. It copies the
 * procedure's error-number output onto the DTO it was given, which is then returned. Connection
 * settings come from the client context at construction.
 */
using Csla;
using Csla.Server;
using CALLAREL.Common.Modules.Security.Library;
using GardeTro.Dal;
using System.Data;
using System.Data.SqlClient;


namespace GardeTro.DalAdoFactory
{
    public class KillSessionDal : ObjectFactory, IKillSessionDal
    {
        public KillSessionDal(ApplicationContext applicationContext)
            : base(applicationContext)
        {
            db = new Database(applicationContext.GetConnStr());
        }

        private Database db;

      
        /// <summary>
        /// Kill the running session of a login
        /// </summary>
        /// <param name="item">LogName</param>
        public KillSessionDto KillSessionCommand(KillSessionDto item)
        {

            using (var connection = new SqlConnection(db.ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "int_uset.sp_w_updKillSession";
                    // The DTO's LogName goes out as @LoginName, and this name is the only input
                    // the procedure receives.
                    command.Parameters.AddWithValue("@LoginName", item.LogName);
                    SqlParameter param = new SqlParameter("@ErrNo", SqlDbType.Int);
                    param.Direction = ParameterDirection.Output;
                    command.Parameters.Add(param);

                    command.ExecuteNonQuery();
                    // A NULL ErrNo (DBNull) makes the int cast throw InvalidCastException after
                    // the procedure has run.
                    item.ErrNo = (int)command.Parameters["@ErrNo"].Value;


                }
            }

            return item;
        }
    }
}
