/*
 * Reads the current branch's display settings by calling a stored procedure with the branch Guid
 * from the client context. The connection comes from client-context settings captured in the
 * constructor. The result is a single BranchInfoDto, and only the first returned row is used.
 */
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Csla.Server;
using CALLAREL.Common.Modules.Security.Library;
using GardeTro.Dal;

namespace GardeTro.DalAdoFactory
{
    public class BranchInfoDal : ObjectFactory, IBranchInfoDal
    {
        public BranchInfoDal(ApplicationContext applicationContext)
            : base(applicationContext)
        {
            // Database settings are captured once, at construction, so the instance keeps the
            // client context that was current when it was created.
            db = new Database(applicationContext.GetConnStr());
        }

        private Database db;


        /// <summary>
        /// Fetch BranchInfo for this branch
        /// </summary>
        /// <returns>Returns a BranchInfo dto</returns>
        public BranchInfoDto Fetch()
        {
            BranchInfoDto item = new();

            using (var connection = new SqlConnection(db.ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.sp_r_getBranchInfo";
                    command.Parameters.AddWithValue("@BranchGuid", ApplicationContext.GetBranchGuid());
                    using (SafeDataReader dr = new SafeDataReader(command.ExecuteReader()))
                    {
                        SetIsReadOnly(item, false);

                        // With no row, the default empty DTO is returned. SafeDataReader turns
                        // NULL columns into empty strings. BranchGuid comes from the context
                        // rather than from the row.
                        if (dr.Read())
                        {
                            item = new BranchInfoDto
                            {
                                BranchGuid = ApplicationContext.GetBranchGuid(),
                                BranchName = dr.GetString("BranchName"),
                                MenuLevels = dr.GetString("MenuLevels"),
                                BranchImagePath = dr.GetString("BranchImagePath"),
                                BranchImageName = dr.GetString("BranchImageName"),
                                DisplayBranchImage = dr.GetString("DisplayBranchImage"),
                            };
                        }

                        SetIsReadOnly(item, true);
                    }
                }
            }
            return item;
        }
    }
}
