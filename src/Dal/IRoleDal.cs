/*
 * Declares role maintenance. Fetch lists roles either for a login name or for a user id, and the
 * two overloads differ only in argument type. Insert and Update take a whole RoleDto, while Delete
 * takes only an id.
 */
using System.Collections.Generic;

namespace GardeTro.Dal
{
    public interface IRoleDal
    {
        void Delete(int id);
        List<RoleDto> Fetch(string loginname);
        List<RoleDto> Fetch(int userId);
        void Insert(RoleDto item);
        void Update(RoleDto item);
    }

    public class RoleDto
    {
        public int RoleId { get; set; }
        public string RoleName { get; set; }
        public int RoleRank { get; set; }
        public int RoleType { get; set; }
        public byte[] LastChanged { get; set; }
        public string CreatedBy { get; set; }
    }
}
