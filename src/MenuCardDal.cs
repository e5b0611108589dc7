/*
 * Reads and writes menu card items for one branch through SQL Server stored procedures, passing
 * the branch guid from the CSLA application context to every call. Each public method opens its
 * own SqlConnection from the connection string built in the constructor, runs one procedure, and
 * closes the connection when its using block ends, so no connection or transaction is shared
 * between calls. Rows come back as MenuCardDto objects. The single-item fetch also carries the
 * image bytes, ImageName and the 8-byte LastChanged value, while the list fetch leaves them out.
 * Insert and Update write server-generated ids and the new LastChanged back into the DTO passed
 * in, so callers keep working with the same instance after saving.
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
    /// <summary>
    /// Derives from CSLA ObjectFactory to get ApplicationContext and SetIsReadOnly, and implements
    /// IMenuCardDal for callers that work through that interface.
    /// </summary>
    public class MenuCardDal : ObjectFactory, IMenuCardDal
    {
        /// <summary>
        /// Serves only as the source of the connection string; each method creates a fresh
        /// SqlConnection from db.ConnectionString.
        /// </summary>
        private Database db;
        public MenuCardDal(Csla.ApplicationContext applicationContext) : base(applicationContext)
        {
            // The connection string is resolved once, when the DAL instance is built, and reused
            // by every later call on this instance.
            db = new Database(ApplicationContextExtender.GetConnStr(applicationContext));
        }

        /// <summary>
        /// Returns the item with the given id within the current branch, or null when the procedure
        /// returns no row; if more than one row comes back, only the first is read.
        /// </summary>
        public MenuCardDto Fetch(int menuCardId)
        {
            MenuCardDto actual = null;

            using (SqlConnection ctx = new SqlConnection(this.db.ConnectionString))
            {
                ctx.Open();
                using (SqlCommand cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "dbo.sp_r_getMenuCardItem";
                    // GetBranchGuid is called on each request rather than cached, so the branch
                    // follows the application context at the time of the call.
                    cmd.Parameters.AddWithValue("@BranchGuid", this.ApplicationContext.GetBranchGuid());
                    cmd.Parameters.AddWithValue("@MenuCardId", menuCardId);
                    // SafeDataReader wraps the raw reader so that database nulls in the typed Get
                    // calls below come back as default values instead of throwing.
                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        if (dr.Read())
                        {
                            // FoodImg is read by ordinal through GetValue and cast, so the whole
                            // image arrives as one byte array in a single call.
                            int fieldOrdinal = dr.GetOrdinal("FoodImg");
                            byte[] foodImgArray = (byte[])dr.GetValue(fieldOrdinal);
                            // LastChanged holds a SQL Server timestamp (rowversion), which is 8
                            // bytes, so a fixed 8-byte buffer receives it whole through GetBytes;
                            // Update later sends this value back as @LastChanged.
                            byte[] lastChanged = new byte[8];
                            dr.GetBytes("LastChanged", 0, lastChanged, 0, 8);
                            // FoodImgBranchId is filled from the column named BranchId here, while
                            // the list fetch reads a column named FoodImgBranchId, because the two
                            // procedures name that column differently.
                            actual = new MenuCardDto
                            {
                                MenuCardId = dr.GetInt32("MenuCardId"),
                                ParentMenuCardId = dr.GetInt32("ParentMenuCardId"),
                                MenuItemCode = dr.GetString("MenuItemCode"),
                                MenuCardDescript = dr.GetString("MenuCardDescript"),
                                MenuCardDescriptShort = dr.GetString("MenuCardDescriptShort"),
                                Price = dr.GetDecimal("Price"),
                                Price2 = dr.GetDecimal("Price2"),
                                IsSubmenu = dr.GetBoolean("IsSubmenu"),
                                LevelNo = dr.GetInt32("LevelNo"),
                                IsSoldOut = dr.GetBoolean("IsSoldOut"),
                                IsSpecial = dr.GetBoolean("IsSpecial"),
                                IsActive = dr.GetBoolean("IsActive"),
                                Ord = dr.GetInt32("Ord"),
                                KitchenId = dr.GetInt32("KitchenId"),
                                FoodImgBranchId = dr.GetInt32("BranchId"),
                                FoodImgId = dr.GetInt32("FoodImgId"),
                                FoodImg = foodImgArray,
                                ImageName = dr.GetString("ImageName"),
                                LastChanged = lastChanged
                            };
                        }
                    }
                }
            }
            return actual;
        }

        /// <summary>
        /// Returns the branch's items in the order the rows arrive, and an empty list rather than
        /// null when there are none. Image bytes, ImageName and LastChanged are not read, so those
        /// DTO members stay at their defaults.
        /// </summary>
        public List<MenuCardDto> Fetch()
        {
            var actual = new List<MenuCardDto>();
            using (SqlConnection ctx = new SqlConnection(this.db.ConnectionString))
            {
                ctx.Open();
                using (SqlCommand cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "dbo.sp_r_getMenuCardByBranchGuid";
                    cmd.Parameters.AddWithValue("@BranchGuid", this.ApplicationContext.GetBranchGuid());

                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        // The ObjectFactory read-only flag on the list is cleared before any row
                        // is added and set again after the last row.
                        this.SetIsReadOnly(actual, false);
                        while (dr.Read())
                        {
                            actual.Add(new MenuCardDto
                            {
                                MenuCardId = dr.GetInt32("MenuCardId"),
                                ParentMenuCardId = dr.GetInt32("ParentMenuCardId"),
                                MenuItemCode = dr.GetString("MenuItemCode"),
                                MenuCardDescript = dr.GetString("MenuCardDescript"),
                                MenuCardDescriptShort = dr.GetString("MenuCardDescriptShort"),
                                Price = dr.GetDecimal("Price"),
                                Price2 = dr.GetDecimal("Price2"),
                                IsSubmenu = dr.GetBoolean("IsSubmenu"),
                                LevelNo = dr.GetInt32("LevelNo"),
                                IsSoldOut = dr.GetBoolean("IsSoldOut"),
                                IsSpecial = dr.GetBoolean("IsSpecial"),
                                IsActive = dr.GetBoolean("IsActive"),
                                Ord = dr.GetInt32("Ord"),
                                KitchenId = dr.GetInt32("KitchenId"),
                                FoodImgBranchId = dr.GetInt32("FoodImgBranchId"),
                                FoodImgId = dr.GetInt32("FoodImgId")
                            });
                        }
                        this.SetIsReadOnly(actual, true);
                    }
                }
            }
            return actual;
        }

        /// <summary>
        /// Adds a new item for the current branch, then copies the generated values onto item: the
        /// image branch id, the image id when one was produced, the new MenuCardId and LastChanged.
        /// </summary>
        public void Insert(MenuCardDto item)
        {
            using (SqlConnection ctx = new SqlConnection(this.db.ConnectionString))
            {
                ctx.Open();
                using (SqlCommand cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "dbo.sp_w_insMenuCardItem";
                    cmd.Parameters.AddWithValue("@BranchGuid", this.ApplicationContext.GetBranchGuid());
                    // A null parent is still sent as a parameter, carrying a database null, so the
                    // procedure receives it in both cases.
                    if (item.ParentMenuCardId.HasValue)
                        cmd.Parameters.AddWithValue("@ParentMenuCardId", item.ParentMenuCardId);
                    else
                        cmd.Parameters.AddWithValue("@ParentMenuCardId", SqlDbType.Int).Value = DBNull.Value;
                    cmd.Parameters.AddWithValue("@MenuItemCode", item.MenuItemCode);
                    cmd.Parameters.AddWithValue("@MenuCardDescript", item.MenuCardDescript);
                    cmd.Parameters.AddWithValue("@MenuCardDescriptShort", item.MenuCardDescriptShort);
                    cmd.Parameters.AddWithValue("@Price", item.Price);
                    cmd.Parameters.AddWithValue("@Price2", item.Price2);
                    cmd.Parameters.AddWithValue("@IsSubMenu", item.IsSubmenu);
                    cmd.Parameters.AddWithValue("@LevelNo", item.LevelNo);
                    cmd.Parameters.AddWithValue("@IsSoldOut", item.IsSoldOut);
                    cmd.Parameters.AddWithValue("@IsSpecial", item.IsSpecial);
                    cmd.Parameters.AddWithValue("@IsActive", item.IsActive);
                    cmd.Parameters.AddWithValue("@Ord", item.Ord);
                    cmd.Parameters.AddWithValue("@KitchenId", item.KitchenId);
                    // Without an image, the parameter is still added. It is typed varbinary with
                    // size -1 (varbinary(max)), so the procedure receives a binary-typed null
                    // instead of a missing parameter.
                    if (item.FoodImg != null)
                        cmd.Parameters.AddWithValue("@FoodImg", item.FoodImg);
                    else
                        cmd.Parameters.Add("@FoodImg", SqlDbType.VarBinary, -1).Value = DBNull.Value;
                    cmd.Parameters.AddWithValue("@ImageName", item.ImageName);
                    cmd.Parameters.AddWithValue("@CreatedBy", item.CreatedBy);
                    // Four output parameters are declared before execution; their values can only
                    // be read after ExecuteNonQuery returns.
                    var param = new SqlParameter("@FoodImgBranchId", SqlDbType.Int);
                    param.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(param);
                    param = new SqlParameter("@FoodImgId", SqlDbType.Int);
                    param.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(param);
                    param = new SqlParameter("@MenuCardId", SqlDbType.Int);
                    param.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(param);
                    param = new SqlParameter("@LastChanged", SqlDbType.Timestamp);
                    param.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(param);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    item.FoodImgBranchId = (int?)cmd.Parameters["@FoodImgBranchId"].Value;
                    // FoodImgId is assigned only when the procedure returned a value. On a
                    // database null, the DTO keeps whatever FoodImgId it already had, unlike
                    // Update, which clears it.
                    if (cmd.Parameters["@FoodImgId"].Value != DBNull.Value)
                    {
                        item.FoodImgId = (int?)cmd.Parameters["@FoodImgId"].Value;
                    }
                    
                    // The casts to int and byte[] expect the procedure to set both @MenuCardId and
                    // @LastChanged.
                    item.MenuCardId = (int)cmd.Parameters["@MenuCardId"].Value;
                    item.LastChanged = (byte[])cmd.Parameters["@LastChanged"].Value;
                }
            }
        }

        /// <summary>
        /// Writes every editable field of item to the row identified by branch guid and MenuCardId,
        /// sending the LastChanged the caller holds. It then refreshes FoodImgId and LastChanged
        /// from the procedure's outputs.
        /// </summary>
        public void Update(MenuCardDto item)
        {
            using (SqlConnection ctx = new SqlConnection(this.db.ConnectionString))
            {
                ctx.Open();
                using (SqlCommand cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "dbo.sp_w_updMenuCardItem";
                    cmd.Parameters.AddWithValue("@BranchGuid", this.ApplicationContext.GetBranchGuid());
                    cmd.Parameters.AddWithValue("@MenuCardId", item.MenuCardId);
                    // A null parent id is coalesced to DBNull in one expression, which has the
                    // same effect Insert gets with its if/else.
                    cmd.Parameters.AddWithValue("@ParentMenuCardId", item.ParentMenuCardId ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MenuItemCode", item.MenuItemCode);
                    cmd.Parameters.AddWithValue("@MenuCardDescript", item.MenuCardDescript);
                    cmd.Parameters.AddWithValue("@MenuCardDescriptShort", item.MenuCardDescriptShort);
                    cmd.Parameters.AddWithValue("@Price", item.Price);
                    cmd.Parameters.AddWithValue("@Price2", item.Price2);
                    cmd.Parameters.AddWithValue("@IsSubMenu", item.IsSubmenu);
                    cmd.Parameters.AddWithValue("@LevelNo", item.LevelNo);
                    cmd.Parameters.AddWithValue("@IsSoldOut", item.IsSoldOut);
                    cmd.Parameters.AddWithValue("@IsSpecial", item.IsSpecial);
                    cmd.Parameters.AddWithValue("@IsActive", item.IsActive);
                    cmd.Parameters.AddWithValue("@Ord", item.Ord);
                    cmd.Parameters.AddWithValue("@KitchenId", item.KitchenId);
                    // Image branch id and image id are sent as database nulls when the item has
                    // none, so the procedure receives both parameters either way.
                    if (item.FoodImgBranchId != null)
                        cmd.Parameters.AddWithValue("@FoodImgBranchId", item.FoodImgBranchId);
                    else
                        cmd.Parameters.AddWithValue("@FoodImgBranchId", SqlDbType.Int).Value = DBNull.Value;
                    if (item.FoodImgId != null)
                        cmd.Parameters.AddWithValue("@FoodImgId", item.FoodImgId);
                    else
                        cmd.Parameters.AddWithValue("@FoodImgId", SqlDbType.Int).Value = DBNull.Value;
                    if (item.FoodImg != null)
                        cmd.Parameters.AddWithValue("@FoodImg", item.FoodImg);
                    else
                        cmd.Parameters.Add("@FoodImg", SqlDbType.VarBinary, -1).Value = DBNull.Value;
                    cmd.Parameters.AddWithValue("@ImageName", item.ImageName);
                    cmd.Parameters.AddWithValue("@ModifiedBy", item.ModifiedBy);
                    // This is the value read by Fetch or returned by the last Insert or Update. It
                    // is replaced from @newLastChanged below, so a second Update on the same DTO
                    // sends the fresh value.
                    cmd.Parameters.AddWithValue("@LastChanged", item.LastChanged);
                    var param = new SqlParameter("@newFoodImgId", SqlDbType.Int);
                    param.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(param);
                    param = new SqlParameter("@newLastChanged", SqlDbType.Timestamp);
                    param.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(param);
                    cmd.ExecuteNonQuery();
                    // A database null from @newFoodImgId sets FoodImgId to null on the DTO,
                    // whereas Insert leaves the old value in that case.
                    if (cmd.Parameters["@newFoodImgId"].Value != DBNull.Value)
                    {
                        item.FoodImgId = (int?)cmd.Parameters["@newFoodImgId"].Value;
                    }
                    else
                    {
                        item.FoodImgId = null;
                    }
                    item.LastChanged = (byte[])cmd.Parameters["@newLastChanged"].Value;
                }
            }
        }

        /// <summary>
        /// Removes the item with the given id in the current branch; nothing is returned, and the
        /// row count from ExecuteNonQuery is discarded.
        /// </summary>
        public void Delete(int menuCardId)
        {
            using (SqlConnection ctx = new SqlConnection(this.db.ConnectionString))
            {
                ctx.Open();
                using (SqlCommand cmd = ctx.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "dbo.sp_w_delMenuCardItem";
                    cmd.Parameters.AddWithValue("@BranchGuid", this.ApplicationContext.GetBranchGuid());
                    cmd.Parameters.AddWithValue("@MenuCardId", menuCardId);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
