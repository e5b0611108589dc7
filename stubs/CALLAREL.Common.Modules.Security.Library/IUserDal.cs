// Stand-in for the membership library's sign-in DAL interface, implemented by GardeTro's UserDal.
using System.Threading.Tasks;

namespace CALLAREL.Common.Modules.Security.Library
{
    public interface IUserDal
    {
        void setDBSett(IDatabaseSettings databaseSettings);
        LoginResult Fetch(string username, byte[] password, bool bothEqual);
        Task<LoginResult> FetchAsync(string username, byte[] password, bool bothEqual);
        LogoutResult Update(string username);
        Task<LogoutResult> UpdateAsync(string username);
    }
}
