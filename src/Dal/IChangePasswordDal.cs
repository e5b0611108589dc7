/*
 * Declares a password-change DAL whose Insert both takes and returns a ChangePasswordDto, so
 * values such as LStatus can come back on the returned object. Password material is carried as
 * byte arrays (PW, Password, Hash) rather than strings.
 */
namespace GardeTro.Dal
{
    public interface IChangePasswordDal
    {
        ChangePasswordDto Insert(ChangePasswordDto item);
    }

    public class ChangePasswordDto
    {
        public string LogName { get; set; }
        public int LogId { get; set; }
        public string LU { get; set; }
        public byte[] PW { get; set; }
        public byte[] Password { get; set; }
        public byte[] Hash { get; set; }
        public int Iid { get; set; }
        public string ModifiedBy { get; set; }
        public int LStatus { get; set; }
        public int LogUID { get; set; }
        public int LogLevel { get; set; }
    }
}
