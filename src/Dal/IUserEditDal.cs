/*
 * Declares user maintenance: fetch one user by id, or a list by login name, plus Insert and
 * Update, both of which return nothing.
 */
using System.Collections.Generic;

namespace GardeTro.Dal
{
    public interface IUserEditDal
    {
        UserDto Fetch(int userId);
        List<UserDto> Fetch(string loginname);
        /// <summary>
        /// Because Insert is void, the example program reads the new UserId back from the same
        /// UserDto after the call.
        /// </summary>
        void Insert(UserDto item);
        void Update(UserDto item);
    }

    public class UserDto
    {
        public int UserId { get; set; }
        public string LoginName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public int UserType { get; set; }
        public bool IsActive { get; set; }
        public byte[] LastChanged { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
    }
}
