/*
 * Lists the kitchens of the current branch by calling a stored procedure with the client-context
 * branch Guid. Each returned row becomes a KitchenDto holding the kitchen id and short
 * description. Connection settings come from the client context when the DAL is constructed.
 */
using Csla;
using Csla.Data;
using Csla.Server;
using CALLAREL.Common.Modules.Security.Library;
using GardeTro.Dal;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace GardeTro.DalAdoFactory
{
    public class KitchenDal : ObjectFactory, IKitchenDal
    {
        public KitchenDal(ApplicationContext applicationContext)
            : base(applicationContext)
        {
            db = new Database(applicationContext.GetConnStr());
        }

        private Database db;

        /// <summary>
        /// Fetch a Kitchen List with PK
        /// </summary>
        /// <returns>Returns a Kitchen dto</returns>
        public List<KitchenDto> Fetch()
        {
            List<KitchenDto> lItem = new();

            using (var connection = new SqlConnection(db.ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // The procedure name has no schema prefix, so SQL Server resolves it against
                    // the connecting user's default schema and then dbo.
                    command.CommandText = "sp_r_getKitchenList";
                    command.Parameters.AddWithValue("@BranchGuid", ApplicationContext.GetBranchGuid());
                    using (SafeDataReader dr = new SafeDataReader(command.ExecuteReader()))
                    {                     

                        // SafeDataReader turns NULL ids into 0 and NULL descriptions into empty
                        // strings. No rows yields an empty list.
                        while (dr.Read())
                        {


                            lItem.Add(
                                new KitchenDto
                                {
                                    KitchenId = dr.GetInt32("KitchenId"),
                                    KitchenDescriptShort = dr.GetString("KitchenDescriptShort"),

                                }
                            );
                        }

                    }
                }
            }
            return lItem;
        }
    }
}
