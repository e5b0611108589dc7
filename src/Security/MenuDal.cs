/*
 * Loads the menu entries a given login may see by running one stored procedure and mapping each
 * row to a MenuDto, including the parent id, ordering value and level that describe the tree. The
 * database target comes from the application context at construction and can be swapped by
 * setDBSett. Whichever Database is held when Fetch(string) runs is the one queried, and each query
 * opens and disposes its own connection inside the call.
 */
using Csla.Data;
using Csla.Server;
using CALLAREL.Common.Modules.Security.Library;
using GardeTro.Dal.Security;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace GardeTro.DalAdoFactory.Security
{
    public class MenuDal : ObjectFactory, IMenuDal
    {
        private Database db;

        public MenuDal(Csla.ApplicationContext applicationContext) : base(applicationContext)
        {
            db = new Database(ApplicationContextExtender.GetConnStr(applicationContext));
        }
        /// <summary>
        /// Call this before Fetch(string) to point later queries at other settings; it replaces the
        /// whole Database object built by the constructor.
        /// </summary>
        public void setDBSett(IDatabaseSettings databaseSettings)
        {
            db = new Database(databaseSettings);
        }

        public List<MenuDto> Fetch()
        {
            var menus = new List<MenuDto>();
                return menus;
        }

        public List<MenuDto> Fetch(string username)
        {
            var menus = new List<MenuDto>();
            using (var cnn = new SqlConnection(db.ConnectionString))
            {
                cnn.Open();
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "int_uset.sp_w_getMenu";
                    cmd.Parameters.AddWithValue("@LoginName", username);
                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        // The list is flagged writable while rows are added and flagged read-only
                        // again once the reader is exhausted.
                        SetIsReadOnly(menus, false);
                        while (dr.Read())
                        {
                            menus.Add(new MenuDto
                            {
                                MenuId = dr.GetString("MenuId"),
                                MenuParentId = dr.GetString("MenuParentId"),
                                MenuTitle = dr.GetString("MenuTitle"),
                                LinkUrl = dr.GetString("LinkUrl"),
                                IsSubmenu = dr.GetBoolean("IsSubmenu"),
                                Ord = dr.GetInt32("Ord"),
                                IconName = dr.GetString("IconName"),
                                MenuLevel = dr.GetInt32("MenuLevel")
                            });
                        }
                        SetIsReadOnly(menus, true);
                    }
                }
            }
            return menus;
        }
    }
}
