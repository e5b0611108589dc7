/*
 * Verifies a security PIN by passing its bytes to a stored procedure and reading every result back
 * through output parameters rather than a result set. Unlike the other data classes, the
 * connection settings come from the injected IConfiguration, not from the CSLA application
 * context. Fetch(byte[]) builds one SecurityPinDto from the four text outputs, the verification
 * code and the branch GUID once the procedure has run.
 */
using Csla.Server;
using Microsoft.Extensions.Configuration;
using GardeTro.Dal;
using GardeTro.Dal.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace GardeTro.DalAdoFactory.Security
{
    public class SecurityPinCodeDal : ObjectFactory, ISecurityPinDal 
    {
        private Database db;

        public SecurityPinCodeDal(IConfiguration configuration, Csla.ApplicationContext applicationContext) : base(applicationContext)
        {
            db = new Database(configuration);
        }

        public List<SecurityPinDto> Fetch()
        {
            var pins = new List<SecurityPinDto>();
            return pins;
        }

        public SecurityPinDto Fetch(byte[] securitypincode)
        {
            SecurityPinDto item = null;
            using (var cnn = new SqlConnection(db.ConnectionString))
            {
                cnn.Open();
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "dbo.sp_r_getSecurityPinVerify";
                    cmd.Parameters.AddWithValue("@SecurityPinCode", securitypincode);

                    SqlParameter outputVarBase = new SqlParameter("@VarBase", SqlDbType.NVarChar, 74)
                    {
                        Direction = ParameterDirection.Output
                    };
                    cmd.Parameters.Add(outputVarBase);
                    SqlParameter outputVarCat = new SqlParameter("@VarCat", SqlDbType.NVarChar, 74)
                    {
                        Direction = ParameterDirection.Output
                    };
                    cmd.Parameters.Add(outputVarCat);

                    SqlParameter outputVarPrivate = new SqlParameter("@VarPrivate", SqlDbType.NVarChar, 74)
                    {
                        Direction = ParameterDirection.Output
                    };
                    cmd.Parameters.Add(outputVarPrivate);

                    SqlParameter outputVarToken = new SqlParameter("@VarToken", SqlDbType.NVarChar, 74)
                    {
                        Direction = ParameterDirection.Output
                    };
                    cmd.Parameters.Add(outputVarToken);

                    // The integer returned here is cast straight to the PinCodeVerification enum,
                    // so the procedure's codes must match that enum's values; an unmatched number
                    // still casts and yields an unnamed enum value.
                    SqlParameter outputVarified = new SqlParameter("@Varified", SqlDbType.Int)
                    {
                        Direction = ParameterDirection.Output
                    };
                    cmd.Parameters.Add(outputVarified);

                    SqlParameter outputBranchIdGuid = new SqlParameter("@BranchGuid", SqlDbType.UniqueIdentifier)
                    {
                        Direction = ParameterDirection.Output
                    };
                    cmd.Parameters.Add(outputBranchIdGuid);

                    // Output parameters are only populated after ExecuteNonQuery returns, which is
                    // why the DTO is built after this call and not while the parameters are being
                    // added.
                    cmd.ExecuteNonQuery();

                    // A NULL text output arrives as DBNull, whose ToString gives an empty string,
                    // but a NULL @Varified or @BranchGuid makes the unboxing casts throw
                    // InvalidCastException.
                    item = new SecurityPinDto
                    {
                        VarBase = cmd.Parameters["@VarBase"].Value.ToString(),
                        VarCat = cmd.Parameters["@VarCat"].Value.ToString(),
                        VarPrivate = cmd.Parameters["@VarPrivate"].Value.ToString(),
                        VarToken = cmd.Parameters["@VarToken"].Value.ToString(),
                        Varified = (PinCodeVerification)(int)cmd.Parameters["@Varified"].Value,
                        BranchIdGuid = (Guid)cmd.Parameters["@BranchGuid"].Value
                    };
                }
            }
            // The item carries the verification outcome in Varified, so callers inspect that field
            // to learn whether the PIN was accepted.
            return item;

        }
    }
}
