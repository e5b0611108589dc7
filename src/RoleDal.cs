/*
 * Reads roles either by login name or by user id, and inserts new roles, each through its own
 * stored procedure in the int_uset schema on a fresh connection. Both fetches map rows the same
 * way: the Name and Rank columns go into RoleName and RoleRank, and the 8-byte LastChanged value
 * goes into a new buffer per row. Insert lets the database assign the role id, rank and
 * LastChanged, and copies them back onto the DTO passed in.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Csla.Server;
using Csla.Data;
using GardeTro.Dal;
using System.Data.SqlClient;
using System.Data;

namespace GardeTro.DalAdoFactory
{
    public class RoleDal : ObjectFactory, IRoleDal
    {
        /// <summary>
        /// Source of the connection string; each method creates a new SqlConnection from it.
        /// </summary>
        private Database db;
        public RoleDal(Csla.ApplicationContext applicationContext) : base(applicationContext)
        {
            db = new Database(ApplicationContextExtender.GetConnStr(applicationContext));
        }

        public void Delete(int id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the roles linked to a login name, in the order the procedure yields them, and an
        /// empty list when there are none.
        /// </summary>
        public List<RoleDto> Fetch(string loginname)
        {
            var actual = new List<RoleDto>();

            using (var ctx = new SqlConnection(this.db.ConnectionString))
            {
                ctx.Open();
                using (var cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_r_getRoles";
                    cmd.Parameters.AddWithValue("@LoginName", loginname);

                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        while (dr.Read())
                        {
                            // A new buffer is needed for each row because each DTO keeps a
                            // reference to its array; reusing one array would leave every role
                            // holding the last row's LastChanged.
                            var lastChanged = new byte[8];
                            dr.GetBytes("LastChanged", 0, lastChanged, 0, 8);
                            actual.Add(new RoleDto
                            {
                                RoleId = dr.GetInt32("RoleId"),
                                RoleName = dr.GetString("Name"),
                                RoleRank = dr.GetInt32("Rank"),
                                RoleType = dr.GetInt32("RoleType"),
                                LastChanged = lastChanged
                            });
                        }
                    }
                }
            }
            return actual;
        }

        /// <summary>
        /// Uses the same mapping as the login-name overload, but the procedure selects roles by
        /// numeric user id.
        /// </summary>
        public List<RoleDto> Fetch(int userId)
        {
            var actual = new List<RoleDto>();

            using (var ctx = new SqlConnection(this.db.ConnectionString))
          
            {
                ctx.Open();
                using (var cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_r_getRolesByUser";
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        while (dr.Read())
                        {
                            byte[] lastChanged = new byte[8];
                            dr.GetBytes("LastChanged", 0, lastChanged, 0, 8);
                            actual.Add(new RoleDto
                            {
                                RoleId = dr.GetInt32("RoleId"),
                                RoleName = dr.GetString("Name"),
                                RoleRank = dr.GetInt32("Rank"),
                                RoleType = dr.GetInt32("RoleType"),
                                LastChanged = lastChanged
                            });
                        }
                    }

                }
            }

            return actual;

        }

        /// <summary>
        /// Creates a role from its name and type, using the local DateTime.Now as CreatedOn. The
        /// rank is not sent; the procedure returns it.
        /// </summary>
        public void Insert(RoleDto item)
        {
            using (var ctx = new SqlConnection(this.db.ConnectionString))
            {
                ctx.Open();
                using (var cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_w_insRole";
                    cmd.Parameters.AddWithValue("@Name", item.RoleName);
                    cmd.Parameters.AddWithValue("@RoleType", item.RoleType);
                    cmd.Parameters.AddWithValue("@CreatedOn", DateTime.Now);
                    cmd.Parameters.AddWithValue("@CreatedBy", item.CreatedBy);
                    // These output parameters carry the generated id, rank and timestamp; the
                    // casts below require the procedure to set all three.
                    var param = new SqlParameter("@RoleId", System.Data.SqlDbType.Int);
                    param.Direction = System.Data.ParameterDirection.Output;
                    cmd.Parameters.Add(param);
                    param = new SqlParameter("@Rank", System.Data.SqlDbType.Int);
                    param.Direction = System.Data.ParameterDirection.Output;
                    cmd.Parameters.Add(param);
                    param = new SqlParameter("@LastChanged", System.Data.SqlDbType.Timestamp);
                    param.Direction = System.Data.ParameterDirection.Output;
                    cmd.Parameters.Add(param);
                    cmd.ExecuteNonQuery();
                    item.RoleId = (int)cmd.Parameters["@RoleId"].Value;
                    item.RoleRank = (int)cmd.Parameters["@Rank"].Value;
                    item.LastChanged = (byte[])cmd.Parameters["@LastChanged"].Value;
                }
            }
        }

        public void Update(RoleDto item)
        {
            throw new NotImplementedException();
        }
    }
}
