/*
 * Resets a login's password through one stored procedure in the int_uset schema and returns the
 * same DTO, filled with three values the procedure reports back. The DTO supplies the login
 * fields, the new password and hash, and the modifier. The modification time is taken from the
 * local clock at the moment of the call.
 */
using Csla.Server;
using GardeTro.Dal;
using System;
using System.Data;
using System.Data.SqlClient;

namespace GardeTro.DalAdoFactory
{
	public class ResetPasswordDal : ObjectFactory, IResetPasswordDal
	{
		private Database db;
		public ResetPasswordDal(Csla.ApplicationContext applicationContext) : base(applicationContext)
		{
			db = new Database(ApplicationContextExtender.GetConnStr(applicationContext));
		}

		public ResetPasswordDto ResetPasswordCommand(ResetPasswordDto item)
		{
			using (SqlConnection ctx = new SqlConnection(db.ConnectionString))
			{
				ctx.Open();
				using (SqlCommand cmd = ctx.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "int_uset.sp_w_updResetPassword";
					cmd.Parameters.AddWithValue("@LogName", item.LogName);
					cmd.Parameters.AddWithValue("@LogId", item.LogId);
					cmd.Parameters.AddWithValue("@LU", item.LU);
					cmd.Parameters.AddWithValue("@Password", item.Password);
					cmd.Parameters.AddWithValue("@Hash", item.Hash);
					// DateTime.Now is local time rather than UTC, so ModifiedOn follows the time
					// zone of the machine running this code.
					cmd.Parameters.AddWithValue("@ModifiedOn", DateTime.Now);
					cmd.Parameters.AddWithValue("@ModifiedBy", item.ModifiedBy);
					var param = new SqlParameter("@LStatus", SqlDbType.Int);
					param.Direction = ParameterDirection.Output;
					cmd.Parameters.Add(param);
					param = new SqlParameter("@LogUID", SqlDbType.Int);
					param.Direction = ParameterDirection.Output;
					cmd.Parameters.Add(param);
					param = new SqlParameter("@LogLevel", SqlDbType.Int);
					param.Direction = ParameterDirection.Output;
					cmd.Parameters.Add(param);
					cmd.ExecuteNonQuery();
					// The int casts require the procedure to set @LStatus, @LogUID and @LogLevel;
					// a database null in any of them throws here.
					item.LStatus = (int)cmd.Parameters["@LStatus"].Value;
					item.LogUID = (int)cmd.Parameters["@LogUID"].Value;
					item.LogLevel = (int)cmd.Parameters["@LogLevel"].Value;
				}
			}
			return item;
		}
	}
}
