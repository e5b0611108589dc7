/*
 * Declares full maintenance of menu cards: fetch one by id or all of them, insert, update, and
 * delete by id. MenuCardDto is the single shape used for every one of these operations.
 */
using System.Collections.Generic;

namespace GardeTro.Dal
{
    public interface IMenuCardDal
    {
        MenuCardDto Fetch(int menuCardId);
        List<MenuCardDto> Fetch();
        /// <summary>
        /// Insert and Update return nothing, so a generated MenuCardId or a new LastChanged value
        /// can reach the caller only through the DTO that was passed in.
        /// </summary>
        void Insert(MenuCardDto item);
        void Update(MenuCardDto item);
        void Delete(int menuCardId);
    }

    public class MenuCardDto
    {
        public int MenuCardId { get; set; }
        /// <summary>
        /// ParentMenuCardId, FoodImgBranchId and FoodImgId are nullable, so a card can exist
        /// without a parent and without an image.
        /// </summary>
        public int? ParentMenuCardId { get; set; }
        public string MenuItemCode { get; set; }
        public string MenuCardDescript { get; set; }
        public string MenuCardDescriptShort { get; set; }
        public decimal Price { get; set; }
        public decimal Price2 { get; set; }
        public bool IsSubmenu { get; set; }
        public int LevelNo { get; set; }
        public bool IsSoldOut { get; set; }
        public bool IsSpecial { get; set; }
        public bool IsActive { get; set; }
        public int Ord { get; set; }
        public int KitchenId { get; set; }
        public int? FoodImgBranchId { get; set; }
        public int? FoodImgId { get; set; }
        public byte[] FoodImg { get; set; }
        public string ImageName { get; set; }
        public byte[] LastChanged { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
    }
}
