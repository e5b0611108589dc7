/*
 * Declares a read-only DAL that lists role types as pairs of id and description.
 */
using System.Collections.Generic;

namespace GardeTro.Dal
{
    public interface IRoleTypeDal
    {
        List<RoleTypeDto> Fetch();
    }

    public class RoleTypeDto
    {
        public int RoleTypeId { get; set; }
        public string Descript { get; set; }
    }
}
