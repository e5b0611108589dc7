/*
 * Declares a DAL that lists the role links of one user id and inserts a link made of user, role
 * and creator.
 */
using System.Collections.Generic;

namespace GardeTro.Dal
{
    public interface IUserRoleDal
    {
        List<UserRoleDto> Fetch(int userId);
        void Insert(UserRoleDto item);
    }

    public class UserRoleDto
    {
        public int UserId { get; set; }
        public int RoleId { get; set; }
        public string CreatedBy { get; set; }
    }
}
