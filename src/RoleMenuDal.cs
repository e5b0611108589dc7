/*
 * Manages which menu entries a role can use, through three stored procedures in the int_uset
 * schema. Fetch lists the menu entries for a role being edited, as seen from a given login, and
 * stamps each DTO with that role id and login so it can be passed straight to Insert. Insert links
 * one menu id to one role. The two Delete overloads remove such a link, one from raw values and
 * one from a DTO, and both call the same procedure.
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
    public class RoleMenuDal : ObjectFactory, IRoleMenuDal
    {
        private Database db;
        public RoleMenuDal(Csla.ApplicationContext applicationContext) : base(applicationContext)
        {
            db = new Database(ApplicationContextExtender.GetConnStr(applicationContext));
        }

        /// <summary>
        /// Reads MenuID, MenuParentID and MenuTitle as strings and maps the IsActive column to
        /// MakeAvailable.
        /// </summary>
        public List<RoleMenuDto> Fetch(string loginname, int roleid2edit)
        {
            var actual = new List<RoleMenuDto>();

            using (var ctx = new SqlConnection(this.db.ConnectionString))
            {
                ctx.Open();
                using (var cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_w_getMenuRole";
                    cmd.Parameters.AddWithValue("@LoginName", loginname);
                    cmd.Parameters.AddWithValue("@RoleId2Edit", roleid2edit);

                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        while (dr.Read())
                        {
                            // RoleId and CreatedBy come from the method arguments rather than the
                            // row, so every DTO in the list carries the role being edited and the
                            // requesting login.
                            actual.Add(new RoleMenuDto
                            {
                                MenuId = dr.GetString("MenuID"),
                                MenuParentId = dr.GetString("MenuParentID"),
                                MenuTitle = dr.GetString("MenuTitle"),
                                IsSubmenu = dr.GetBoolean("IsSubmenu"),
                                MakeAvailable = dr.GetBoolean("IsActive"),
                                RoleId = roleid2edit,
                                CreatedBy = loginname,
                            });
                        }
                    }
                }
            }
            return actual;
        }

        /// <summary>
        /// Sends only the menu id, role id and creator; no output is read back, so the DTO is left
        /// unchanged.
        /// </summary>
        public void Insert(RoleMenuDto item)
        {
            using (SqlConnection ctx = new SqlConnection(this.db.ConnectionString))
            {
                ctx.Open();
                using (SqlCommand cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_w_insMenuRole";
                    cmd.Parameters.AddWithValue("@MenuID", item.MenuId);
                    cmd.Parameters.AddWithValue("@RoleId", item.RoleId);
                    cmd.Parameters.AddWithValue("@CreatedBy", item.CreatedBy);
                    cmd.ExecuteNonQuery();
                }
            }
        }



        /// <summary>
        /// Removes the link between one menu id and one role id, given as plain values.
        /// </summary>
        public void Delete(string menuid, int roleid)
        {
            using (SqlConnection ctx = new SqlConnection(this.db.ConnectionString))
            {
                ctx.Open();
                using (SqlCommand cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_w_delMenuRole";
                    cmd.Parameters.AddWithValue("@MenuID", menuid);
                    cmd.Parameters.AddWithValue("@RoleId", roleid);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Delete(RoleMenuDto item)
        {
            using (SqlConnection ctx = new SqlConnection(this.db.ConnectionString))
            {
                ctx.Open();
                using (SqlCommand cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_w_delMenuRole";
                    // The parameters are added in the opposite order to the other overload; this
                    // does not matter because a stored procedure command binds parameters by name.
                    cmd.Parameters.AddWithValue("@RoleId", item.RoleId);
                    cmd.Parameters.AddWithValue("@MenuID", item.MenuId);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
