/*
 * Declares the DAL that links menus to roles. Fetch lists menu entries for a login name and the
 * role being edited. Delete removes a link either by menu id and role id, or by a whole
 * RoleMenuDto.
 */
using System.Collections.Generic;

namespace GardeTro.Dal
{
    public interface IRoleMenuDal
    {
        List<RoleMenuDto> Fetch(string loginname, int roleid2edit);
        void Insert(RoleMenuDto item);
        void Delete(string menuid, int roleid);
        void Delete(RoleMenuDto item);
    }

    public class RoleMenuDto
    {
        /// <summary>
        /// MenuId and MenuParentId are strings, while RoleId is an int.
        /// </summary>
        public string MenuId { get; set; }
        public string MenuParentId { get; set; }
        public string MenuTitle { get; set; }
        public bool IsSubmenu { get; set; }
        public bool MakeAvailable { get; set; }
        public int RoleId { get; set; }
        public string CreatedBy { get; set; }
    }
}
