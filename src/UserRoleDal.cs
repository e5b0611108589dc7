/*
 * Lists and adds links between a user and roles through two stored procedures, using UserRoleDto
 * in both directions. The Database field is readonly, so the connection target fixed in the
 * constructor holds for the object's lifetime. Each method opens its own connection.
 */
using Csla.Data;
using Csla.Server;
using GardeTro.Dal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace GardeTro.DalAdoFactory
{
    public class UserRoleDal : ObjectFactory, IUserRoleDal
    {
        readonly private Database db;

        public UserRoleDal(Csla.ApplicationContext applicationContext) : base(applicationContext)
        {
            db = new Database(ApplicationContextExtender.GetConnStr(applicationContext));
        }

        public List<UserRoleDto> Fetch(int userId)
        {
            var item = new List<UserRoleDto>();
            using (var cnn = new SqlConnection(db.ConnectionString))
            {
                cnn.Open();
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_r_getUserRoles";
                    cmd.Parameters.AddWithValue("@UserId", userId);

                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        while (dr.Read())
                        {
                            // UserId is copied from the argument rather than read from the row, so
                            // every DTO carries the requested id, since only RoleId is read from
                            // the result set.
                            item.Add(new UserRoleDto
                            {
                                UserId = userId,
                                RoleId = dr.GetInt32("RoleId")
                            });
                        }
                    }
                }
            }

            return item;
        }

        public void Insert(UserRoleDto item)
        {
            using (var cnn = new SqlConnection(db.ConnectionString))
            {
                cnn.Open();
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_w_insUserRole";
                    cmd.Parameters.AddWithValue("@UserId", item.UserId);
                    cmd.Parameters.AddWithValue("@RoleId", item.RoleId);
                    // The procedure's @LoginName parameter is filled from CreatedBy, so the DTO
                    // must carry the creating login in that property.
                    cmd.Parameters.AddWithValue("@LoginName", item.CreatedBy);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Callers receive a plain Exception with only the original message; the
                        // original exception type, such as SqlException, and its stack trace are
                        // not carried along.
                        throw new Exception(ex.Message);
                    }

                }
            }
        }
    }
}
