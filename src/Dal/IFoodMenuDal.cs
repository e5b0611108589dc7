/*
 * Declares a read-only DAL that returns the food menu as a flat list. Each FoodMenuDto row carries
 * its own price, sold-out flag, kitchen and inline image bytes. The hierarchy is expressed through
 * ParentMenuCardId and LevelNo rather than by nesting.
 */
using System.Collections.Generic;

namespace GardeTro.Dal
{
    public interface IFoodMenuDal
    {
        List<FoodMenuDto> Fetch();
    }

    public class FoodMenuDto
    {
        public int BranchId { get; set; }
        public int MenuCardId { get; set; }
        /// <summary>
        /// ParentMenuCardId is a plain int here, whereas MenuCardDto declares it nullable, so no
        /// null is available to mark a top-level item in this DTO.
        /// </summary>
        public int ParentMenuCardId { get; set; }
        public string MenuItemCode { get; set; }
        public string MenuCardDescript { get; set; }
        public string MenuCardDescriptShort { get; set; }
        public bool IsSubmenu { get; set; }
        public int LevelNo { get; set; }
        public bool IsSoldOut { get; set; }
        public string CurrencySymbol { get; set; }
        public decimal Price { get; set; }
        public int KithchenId { get; set; }
        public int FoodImgId { get; set; }
        public byte[] FoodImg { get; set; }
    }
}
