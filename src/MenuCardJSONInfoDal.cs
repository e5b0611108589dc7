/*
 * Fetches a prepared JSON text and an associated path for the current branch, choosing one of
 * three stored procedures by the menu argument. At most one row is read. When no row comes back,
 * the caller gets the empty DTO created up front rather than null.
 */
using Csla.Data;
using Csla.Server;
using GardeTro.Dal;
using System.Data;
using System.Data.SqlClient;

namespace GardeTro.DalAdoFactory
{
    public class MenuCardJSONInfoDal : ObjectFactory, IMenuCardJSONInfoDal
    {
        private Database db;
        public MenuCardJSONInfoDal(Csla.ApplicationContext applicationContext) : base(applicationContext)
        {
            db = new Database(ApplicationContextExtender.GetConnStr(applicationContext));
        }

        public MenuCardJSONInfoDto Fetch(string menu)
        {
            MenuCardJSONInfoDto actual = new MenuCardJSONInfoDto();
            using (SqlConnection ctx = new SqlConnection(db.ConnectionString))
            {
                ctx.Open();
                using (SqlCommand command = ctx.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // Only "item", "special" and "heading", compared case-sensitively, set
                    // CommandText; any other value leaves it unset, and ExecuteReader then throws.
                    if (menu == "item") command.CommandText = "dbo.sp_r_getMenuCardJSON";
                    if (menu == "special") command.CommandText = "dbo.sp_r_getMenuCardSpecialJSON";
                    if (menu == "heading") command.CommandText = "dbo.sp_r_getMenuCardHeadingJSON";
                    command.Parameters.AddWithValue("@BranchGuid", this.ApplicationContext.GetBranchGuid());

                    using (var dr = new SafeDataReader(command.ExecuteReader()))
                    {
                        this.SetIsReadOnly(actual, false);
                        if (dr.Read())
                        {
                            // The first row replaces the blank DTO, so the read-only flag set
                            // afterwards lands on this new instance.
                            actual = new MenuCardJSONInfoDto
                            {
                                JsonResult = dr.GetString("JsonResult"),
                                PathAndFile = dr.GetString("PathAndFile")
                            };
                        }
                        this.SetIsReadOnly(actual, true);
                    }
                }
            }
            return actual;
        }
    }
}
