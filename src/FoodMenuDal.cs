/*
 * Loads the menu card for the current branch. The stored procedure gets the branch Guid from the
 * client context, and every row, image bytes included, becomes a FoodMenuDto in the returned list.
 * Connection settings are taken from the client context when the DAL is constructed.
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
    public class FoodMenuDal : ObjectFactory, IFoodMenuDal
    {
        public FoodMenuDal(ApplicationContext applicationContext)
            : base(applicationContext)
        {
            db = new Database(applicationContext.GetConnStr());
        }

        private Database db;

        /// <summary>
        /// Fetch the Food Menu for this branch
        /// </summary>
        /// <returns>Returns a list of Food Menu dtos</returns>
        public List<FoodMenuDto> Fetch()
        {
            List<FoodMenuDto> lItem = new();

            using (var connection = new SqlConnection(db.ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.sp_r_getMenuCard";
                    command.Parameters.AddWithValue("@BranchGuid", ApplicationContext.GetBranchGuid());
                    using (SafeDataReader dr = new SafeDataReader(command.ExecuteReader()))
                    {
                        // The list is flagged writable for the loop and read-only once all rows
                        // are in, the same pattern BranchInfoDal uses for its DTO.
                        SetIsReadOnly(lItem, false);

                        while (dr.Read())
                        {
                            // The ordinal is looked up again for each row. The image column is
                            // read by position with GetValue and cast to byte[] instead of through
                            // a typed SafeDataReader getter, so a value that is not binary makes
                            // the cast throw.
                            int fieldOrdinal = dr.GetOrdinal("FoodImg");

                            byte[] img = (byte[])dr.GetValue(fieldOrdinal);

                            // Columns other than the image go through SafeDataReader's named
                            // getters, which replace NULL with 0, false or an empty string. The
                            // KitchenId column fills the property spelled KithchenId.
                            lItem.Add(
                                new FoodMenuDto
                                {
                                    BranchId = dr.GetInt32("BranchId"),
                                    MenuCardId = dr.GetInt32("MenuCardId"),
                                    ParentMenuCardId = dr.GetInt32("ParentMenuCardId"),
                                    MenuItemCode = dr.GetString("MenuItemCode"),
                                    MenuCardDescript = dr.GetString("MenuCardDescript"),
                                    MenuCardDescriptShort = dr.GetString("MenuCardDescriptShort"),
                                    IsSubmenu = dr.GetBoolean("IsSubmenu"),
                                    LevelNo = dr.GetInt32("LevelNo"),
                                    IsSoldOut = dr.GetBoolean("IsSoldOut"),
                                    CurrencySymbol = dr.GetString("CurrencySymbol"),
                                    Price = dr.GetDecimal("Price"),
                                    KithchenId = dr.GetInt32("KitchenId"),
                                    FoodImgId = dr.GetInt32("FoodImgId"),
                                    FoodImg = img,

                                }
                            );
                        }

                        SetIsReadOnly(lItem, true);
                    }
                }
            }
            // An empty list comes back when the branch has no menu rows.
            return lItem;
        }
    }
}
