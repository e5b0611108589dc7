/*
 * Authentication is delegated to CALLARELMembership, a fresh instance per call. Only after a
 * successful, authenticated result does this class query the database itself for role names. The
 * Database field serves the role query alone, so setDBSett affects roles but not the login or
 * logout calls, and logout is a single pass-through to the same membership class.
 */
using Csla.Data;
using Csla.Server;
using CALLAREL.Common.Modules.Security.Library;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace GardeTro.DalAdoFactory
{
    /// <summary>
    /// Signs users in and out through CALLARELMembership and attaches role names to an
    /// authenticated login.
    /// </summary>
    public class UserDal : ObjectFactory, IUserDal
    {
        private Database db;

        public UserDal(Csla.ApplicationContext applicationContext) : base(applicationContext)
        {
            db = new Database(ApplicationContextExtender.GetConnStr(applicationContext));
        }
        public void setDBSett(IDatabaseSettings databaseSettings)
        {
            db = new Database(databaseSettings);
        }

        public LoginResult Fetch(string username, byte[] password, bool bothEqual)
        {
            LoginResult loginuser = new CALLARELMembership().LoginUser(username, password, bothEqual);

            // Roles are attached only when a result exists and reports IsAuthenticated; a failed
            // or null login is returned as is, with Roles left at whatever the membership class
            // set.
            if (loginuser != null)
            {
                if (loginuser.IsAuthenticated == true)
                {
                    loginuser.Roles = FetchUserRoles(loginuser.UserId);
                }
            }
            return loginuser;
        }


        public async Task<LoginResult> FetchAsync(string username, byte[] password, bool bothEqual)
        {
            LoginResult loginuser = await new CALLARELMembership().LoginUserAsync(username, password, bothEqual);

            if (loginuser != null)
            {
                if (loginuser.IsAuthenticated == true)
                {
                    // The role lookup after the awaited login runs synchronously on the current
                    // thread.
                    loginuser.Roles = FetchUserRoles(loginuser.UserId);
                }
            }
            return loginuser;
        }

        private string[] FetchUserRoles(int userId)
        {
            var item = new List<string>();

            using (var cnn = new SqlConnection(db.ConnectionString))
            {
                cnn.Open();
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_r_getRolesByUser";
                    cmd.Parameters.AddWithValue("@UserId", userId);

                    // Each row contributes its Name column. With SafeDataReader a NULL name
                    // becomes an empty string in the array, and a user with no roles yields an
                    // empty array rather than null.
                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        SetIsReadOnly(item, false);
                        while (dr.Read())
                        {

                            item.Add(dr.GetString("Name"));
                        }
                        SetIsReadOnly(item, true);
                    }
                }
            }

            return item.ToArray();
        }

        public LogoutResult Update(string username)
        {
            return new CALLARELMembership().LogoutUser(username);
        }

        public async Task<LogoutResult> UpdateAsync(string username)
        {
            return new CALLARELMembership().LogoutUser(username);
        }
    }
}
