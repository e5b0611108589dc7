// Stand-in for the membership library's sign-in service. It refuses every sign-in until an account
// is registered with it; a registered name with the same password bytes is signed in.
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace CALLAREL.Common.Modules.Security.Library
{
    public class CALLARELMembership
    {
        private static readonly ConcurrentDictionary<string, (byte[] Password, int UserId)> Accounts = new();
        private static readonly ConcurrentDictionary<string, bool> SignedIn = new();

        public static void RegisterAccount(string username, byte[] password, int userId)
        {
            Accounts[username] = (password, userId);
        }

        public LoginResult LoginUser(string username, byte[] password, bool bothEqual)
        {
            if (username == null || password == null || !Accounts.TryGetValue(username, out var account)
                || !account.Password.SequenceEqual(password))
            {
                return new LoginResult();
            }
            SignedIn[username] = true;
            return new LoginResult { IsAuthenticated = true, UserId = account.UserId };
        }

        public Task<LoginResult> LoginUserAsync(string username, byte[] password, bool bothEqual)
        {
            return Task.FromResult(LoginUser(username, password, bothEqual));
        }

        public LogoutResult LogoutUser(string username)
        {
            return new LogoutResult { IsLoggedOut = username != null && SignedIn.TryRemove(username, out _) };
        }
    }

    public class LoginResult
    {
        public bool IsAuthenticated { get; set; }
        public int UserId { get; set; }
        public string[] Roles { get; set; }
    }

    public class LogoutResult
    {
        public bool IsLoggedOut { get; set; }
    }
}
