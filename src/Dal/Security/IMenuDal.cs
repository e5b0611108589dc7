/*
 * Declares the menu DAL for the security area. setDBSett hands it the membership library's
 * IDatabaseSettings, and Fetch lists menu entries either all at once or for one user name.
 */
using System.Collections.Generic;
using CALLAREL.Common.Modules.Security.Library;

namespace GardeTro.Dal.Security
{
    public interface IMenuDal
    {
        /// <summary>
        /// The library's IUserDal declares the same setDBSett signature, so both DALs take their
        /// settings in the same way.
        /// </summary>
        void setDBSett(IDatabaseSettings databaseSettings);
        List<MenuDto> Fetch();
        List<MenuDto> Fetch(string username);
    }

    public class MenuDto
    {
        public string MenuId { get; set; }
        public string MenuParentId { get; set; }
        public string MenuTitle { get; set; }
        public string LinkUrl { get; set; }
        public bool IsSubmenu { get; set; }
        public int Ord { get; set; }
        public string IconName { get; set; }
        public int MenuLevel { get; set; }
    }
}
