/*
 * Declares a password-reset command that takes and returns a ResetPasswordDto. That DTO has the
 * same fields as ChangePasswordDto except PW and Iid.
 */
namespace GardeTro.Dal
{
    public interface IResetPasswordDal
    {
        ResetPasswordDto ResetPasswordCommand(ResetPasswordDto item);
    }

    public class ResetPasswordDto
    {
        public string LogName { get; set; }
        public int LogId { get; set; }
        public string LU { get; set; }
        public byte[] Password { get; set; }
        public byte[] Hash { get; set; }
        public string ModifiedBy { get; set; }
        public int LStatus { get; set; }
        public int LogUID { get; set; }
        public int LogLevel { get; set; }
    }
}
