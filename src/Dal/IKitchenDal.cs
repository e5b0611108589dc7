/*
 * Declares a read-only DAL that lists kitchens as pairs of id and short description.
 */
using System.Collections.Generic;

namespace GardeTro.Dal
{
    public interface IKitchenDal
    {
        List<KitchenDto> Fetch();
    }

    public class KitchenDto
    {
        public int KitchenId { get; set; }
        public string KitchenDescriptShort { get; set; }
    }
}
