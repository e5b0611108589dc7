/*
 * Sends a password change for one login to a stored procedure. It writes the procedure's three
 * integer outputs back onto the same DTO it was given, which Insert then returns. Connection
 * settings come from the client context when the DAL is constructed.
 */
using Csla;
using Csla.Server;
using CALLAREL.Common.Modules.Security.Library;
using GardeTro.Dal;
using System;
using System.Data;
using System.Data.SqlClient;

namespace GardeTro.DalAdoFactory
{
    public class ChangePasswordDal : ObjectFactory, IChangePasswordDal
    {
        public ChangePasswordDal(ApplicationContext applicationContext)
            : base(applicationContext)
        {
            db = new Database(applicationContext.GetConnStr());
        }

        private Database db;


        /// <summary>
        /// Change users password
        /// </summary>
        /// <param name="item">LogName, LogId, Password, Hash, Iid and ModifiedBy</param>
        public ChangePasswordDto Insert(ChangePasswordDto item)
        {

            using (var connection = new SqlConnection(db.ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "int_uset.sp_w_updChangePassword";
                    // AddWithValue infers SQL types from the DTO values. A property left null
                    // gives a parameter whose Value is null, which SqlClient does not send, so the
                    // procedure sees it as not supplied.
                    command.Parameters.AddWithValue("@LogName", item.LogName);
                    command.Parameters.AddWithValue("@LogId", item.LogId);
                    command.Parameters.AddWithValue("@LU", item.LU);
                    command.Parameters.AddWithValue("@PW", item.PW);
                    command.Parameters.AddWithValue("@Password", item.Password);
                    command.Parameters.AddWithValue("@Hash", item.Hash);
                    command.Parameters.AddWithValue("@Iid", item.Iid);
                    // Stamped from the web server's local clock, not UTC and not the database
                    // clock.
                    command.Parameters.AddWithValue("@ModifiedOn", System.DateTime.Now);
                    command.Parameters.AddWithValue("@ModifiedBy", item.ModifiedBy);
                    SqlParameter param = new SqlParameter("@LStatus", SqlDbType.Int);
                    param.Direction = ParameterDirection.Output;
                    command.Parameters.Add(param);
                    param = new SqlParameter("@LogUID", SqlDbType.Int);
                    param.Direction = ParameterDirection.Output;
                    command.Parameters.Add(param);
                    param = new SqlParameter("@LogLevel", SqlDbType.Int);
                    param.Direction = ParameterDirection.Output;
                    command.Parameters.Add(param);

                    command.ExecuteNonQuery();
                    // Each output is cast straight to int. If the procedure leaves one NULL
                    // (DBNull), the cast throws InvalidCastException after the procedure has
                    // already executed.
                    item.LStatus = (int)command.Parameters["@LStatus"].Value;
                    item.LogUID = (int)command.Parameters["@LogUID"].Value;
                    item.LogLevel = (int)command.Parameters["@LogLevel"].Value;

                }
            }

            return item;
        }
    }
}
