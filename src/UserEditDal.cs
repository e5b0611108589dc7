/*
 * Reads, creates and updates user records through stored procedures, moving data in and out of
 * UserDto. LastChanged holds a row version: Fetch(int) reads it from the row, Insert receives it
 * as an output, and Update sends the caller's copy and stores what the database returns. This
 * keeps each DTO paired with the version it was last saved or read at. Each method opens and
 * disposes its own connection, and Insert and Update write the generated values back into the DTO
 * they were given.
 */
using Csla.Server;
using GardeTro.Dal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Csla.Data;

namespace GardeTro.DalAdoFactory
{
    public class UserEditDal : ObjectFactory, IUserEditDal
    {
        private Database db;
        public UserEditDal(Csla.ApplicationContext applicationContext) : base(applicationContext)
        {
            db = new Database(ApplicationContextExtender.GetConnStr(applicationContext));
        }
        /// <summary>
        /// Returns null when the procedure yields no row; only the first row is read if several
        /// come back.
        /// </summary>
        public UserDto Fetch(int userId)
        {
            UserDto item = null;
            using (var cnn = new SqlConnection(db.ConnectionString))
            {
                cnn.Open();
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_r_getUser";
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        if (dr.Read())
                        {
                            // A SQL timestamp/rowversion is eight bytes, so a fixed eight-byte
                            // buffer receives the whole value.
                            byte[] lastChanged = new byte[8];
                            dr.GetBytes("LastChanged", 0, lastChanged, 0, 8);

                            item = new UserDto
                            {
                                UserId = dr.GetInt32("UserId"),
                                LoginName = dr.GetString("LoginName"),
                                FirstName = dr.GetString("FirstName"),
                                LastName = dr.GetString("LastName"),
                                DisplayName = dr.GetString("DisplayName"),
                                UserType = dr.GetInt32("UserType"),
                                IsActive = dr.GetBoolean("IsActive"),
                                LastChanged = lastChanged
                            };
                        }
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Only UserId and LoginName are mapped here; every other field of each returned DTO stays
        /// at its default, including a null LastChanged.
        /// </summary>
        public List<UserDto> Fetch(string loginname)
        {
            var item = new List<UserDto>();

            using (var cnn = new SqlConnection(db.ConnectionString))
            {
                cnn.Open();
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_r_getUserList";
                    cmd.Parameters.AddWithValue("@LoginName", loginname);

                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        while (dr.Read())
                        {

                            item.Add(new UserDto
                            {
                                UserId = dr.GetInt32("UserId"),
                                LoginName = dr.GetString("LoginName")
                            });
                        }
                    }
                }
            }

            return item;
        }

        public void Insert(UserDto item)
        {
            using (var cnn = new SqlConnection(db.ConnectionString))
            {
                cnn.Open();
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_w_insUser";
                    cmd.Parameters.AddWithValue("@LoginName", item.LoginName);
                    cmd.Parameters.AddWithValue("@FirstName", item.FirstName);
                    cmd.Parameters.AddWithValue("@LastName", item.LastName);
                    cmd.Parameters.AddWithValue("@DisplayName", item.DisplayName);
                    cmd.Parameters.AddWithValue("@IsActive", item.IsActive);
                    cmd.Parameters.AddWithValue("@UserType", item.UserType);

                    // Creation time is taken from this process's local clock via DateTime.Now, not
                    // from the database server, and CreatedBy is passed through unchanged from the
                    // DTO.
                    cmd.Parameters.AddWithValue("@CreatedOn", DateTime.Now);
                    cmd.Parameters.AddWithValue("@CreatedBy", item.CreatedBy);

                    // Both values are produced by the procedure; after the call the DTO carries
                    // its new id and first row version, so it can go to Update without a re-fetch.
                    SqlParameter outputIdParam = new SqlParameter("@UserId", SqlDbType.Int)
                    {
                        Direction = ParameterDirection.Output
                    };
                    cmd.Parameters.Add(outputIdParam);

                    SqlParameter outputLastChanged = new SqlParameter("@LastChanged", SqlDbType.Timestamp)
                    {
                        Direction = ParameterDirection.Output
                    };
                    cmd.Parameters.Add(outputLastChanged);

                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    // The casts assume the procedure set both outputs; a NULL would arrive as
                    // DBNull and make these casts throw.
                    item.UserId = (int)cmd.Parameters["@UserId"].Value;
                    item.LastChanged = (byte[])cmd.Parameters["@LastChanged"].Value;
                }
            }

        }

        public void Update(UserDto item)
        {
            using (var cnn = new SqlConnection(db.ConnectionString))
            {
                cnn.Open();
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_w_updUser";
                    cmd.Parameters.AddWithValue("@UserId", item.UserId);
                    cmd.Parameters.AddWithValue("@LoginName", item.LoginName);
                    cmd.Parameters.AddWithValue("@FirstName", item.FirstName);
                    cmd.Parameters.AddWithValue("@LastName", item.LastName);
                    cmd.Parameters.AddWithValue("@DisplayName", item.DisplayName);
                    cmd.Parameters.AddWithValue("@IsActive", item.IsActive);
                    cmd.Parameters.AddWithValue("@UserType", item.UserType);
                    // ModifiedOn, like CreatedOn in Insert, uses the local clock of the process
                    // running this code.
                    cmd.Parameters.AddWithValue("@ModifiedOn", DateTime.Now);
                    cmd.Parameters.AddWithValue("@ModifiedBy", item.ModifiedBy);

                    SqlParameter outputLastChanged = new SqlParameter("@LastChanged", SqlDbType.Timestamp)
                    {
                        Direction = ParameterDirection.InputOutput,
                        Value = item.LastChanged
                    };
                    cmd.Parameters.Add(outputLastChanged);

                    cmd.ExecuteNonQuery();

                    item.UserId = (int)cmd.Parameters["@UserId"].Value;
                    // Storing the returned version means a second Update with the same DTO sends
                    // the new value rather than the stale one.
                    item.LastChanged = (byte[])cmd.Parameters["@LastChanged"].Value;

                }
            }
        }
    }
}
