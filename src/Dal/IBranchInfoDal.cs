/*
 * Declares a DAL whose Fetch takes no argument and returns one BranchInfoDto. The returned DTO
 * holds the branch Guid, name, menu levels and image settings.
 */
using System;

namespace GardeTro.Dal
{
    public interface IBranchInfoDal
    {
        BranchInfoDto Fetch();
    }

    public class BranchInfoDto
    {
        public Guid BranchGuid { get; set; }
        public string BranchName { get; set; }
        public string MenuLevels { get; set; }
        public string BranchImagePath { get; set; }
        public string BranchImageName { get; set; }
        public string DisplayBranchImage { get; set; }
    }
}
