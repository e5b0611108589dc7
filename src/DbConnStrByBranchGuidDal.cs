/*
 * Looks up a branch by Guid through one stored procedure and returns its output values as a
 * DbConnStrByBranchGuidDto. Unlike the other DALs here, it builds its Database from
 * IConfiguration, so it does not need the client-context entries that GetConnStr reads. The
 * outputs it returns carry those same Var names. The parameterless Fetch does no database work.
 */
using Csla;
using Csla.Server;
using Microsoft.Extensions.Configuration;
using GardeTro.Dal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace GardeTro.DalAdoFactory
{
    public class DbConnStrByBranchGuidDal : ObjectFactory, IDbConnStrByBranchGuidDal
    {
        public DbConnStrByBranchGuidDal(ApplicationContext applicationContext, IConfiguration configuration)
            : base(applicationContext)
        {
            db = new Database(configuration);
        }

        private Database db;

        /// <summary>
        /// Returns an empty list of db connection strings
        /// </summary>
        public List<DbConnStrByBranchGuidDto> Fetch()
        {
            List<DbConnStrByBranchGuidDto> lItem = new();
            return lItem;
        }

        /// <summary>
        /// Find db connection string
        /// </summary>
        /// <param name="branchguid">Branch Guid</param>
        public DbConnStrByBranchGuidDto Fetch(Guid branchguid)
        {
            // This placeholder is always replaced after the call. If the procedure throws, the
            // exception propagates and nothing is returned.
            DbConnStrByBranchGuidDto item = new();

            using (var connection = new SqlConnection(db.ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.sp_r_getBranchIdGuidVerify";
                    command.Parameters.AddWithValue("@BranchGuid", branchguid);
                    // NVarChar output parameters need a Size, and SqlClient truncates any longer
                    // value the procedure writes to the size given here.
                    SqlParameter param = new SqlParameter("@VarBase", SqlDbType.NVarChar, 74);
                    param.Direction = ParameterDirection.Output;
                    command.Parameters.Add(param);
                    param = new SqlParameter("@VarCat", SqlDbType.NVarChar, 74);
                    param.Direction = ParameterDirection.Output;
                    command.Parameters.Add(param);
                    param = new SqlParameter("@VarPrivate", SqlDbType.NVarChar, 74);
                    param.Direction = ParameterDirection.Output;
                    command.Parameters.Add(param);
                    param = new SqlParameter("@VarToken", SqlDbType.NVarChar, 74);
                    param.Direction = ParameterDirection.Output;
                    command.Parameters.Add(param);
                    // Varified is the only integer output; the rest are strings.
                    param = new SqlParameter("@Varified", SqlDbType.Int);
                    param.Direction = ParameterDirection.Output;
                    command.Parameters.Add(param);
                    param = new SqlParameter("@CompanyFilePath", SqlDbType.NVarChar, 200);
                    param.Direction = ParameterDirection.Output;
                    command.Parameters.Add(param);
                    param = new SqlParameter("@MenuFileName", SqlDbType.NVarChar, 100);
                    param.Direction = ParameterDirection.Output;
                    command.Parameters.Add(param);


                    // ExecuteNonQuery is enough because every result is read from output
                    // parameters, which are filled once the call returns.
                    command.ExecuteNonQuery();
                    item = new DbConnStrByBranchGuidDto
                    {
                        BranchIdGuid = branchguid,
                        VarBase = command.Parameters["@VarBase"].Value.ToString(),
                        VarCat = command.Parameters["@VarCat"].Value.ToString(),
                        VarPrivate = command.Parameters["@VarPrivate"].Value.ToString(),
                        VarToken = command.Parameters["@VarToken"].Value.ToString(),
                        Varified = (int)command.Parameters["@Varified"].Value,
                        CompanyFilePath = command.Parameters["@CompanyFilePath"].Value.ToString(),
                        MenuFileName = command.Parameters["@MenuFileName"].Value.ToString(),
                    };

                }
            }

            return item;
        }
    }
}
