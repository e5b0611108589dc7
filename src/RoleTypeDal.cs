/*
 * Loads the list of role levels from one stored procedure, mapping the RoleLevelId column to
 * RoleTypeId and Descript to Descript. The list's read-only flag is cleared while rows are added
 * and set once the reader has no more rows. An empty list comes back when the procedure returns
 * nothing.
 */
using System.Collections.Generic;
using System.Text;
using Csla.Server;
using Csla.Data;
using GardeTro.Dal;
using System.Data.SqlClient;
using System.Data;

namespace GardeTro.DalAdoFactory
{
    public class RoleTypeDal : ObjectFactory, IRoleTypeDal
    {
        private Database db;
        public RoleTypeDal(Csla.ApplicationContext applicationContext) : base(applicationContext)
        {
            db = new Database(ApplicationContextExtender.GetConnStr(applicationContext));
        }
        public List<RoleTypeDto> Fetch()
        {
            var actual = new List<RoleTypeDto>();
            using (SqlConnection ctx = new SqlConnection(this.db.ConnectionString))
            {
                ctx.Open();
                using (SqlCommand cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_r_getRoleLevelList";

                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        this.SetIsReadOnly(actual, false);
                        while (dr.Read())
                        {
                            // Each row becomes one DTO, added in the order the procedure returns
                            // them.
                            actual.Add(new RoleTypeDto { RoleTypeId = dr.GetInt32("RoleLevelId"), Descript = dr.GetString("Descript") });
                        }
                        this.SetIsReadOnly(actual, true);
                    }
                }
            }

            return actual;
        }
    }
}
