/*
 * Declares a command DAL that takes a login name and returns a KillSessionDto whose ErrNo carries
 * a result number.
 */
namespace GardeTro.Dal
{
    public interface IKillSessionDal
    {
        KillSessionDto KillSessionCommand(KillSessionDto item);
    }

    public class KillSessionDto
    {
        public string LogName { get; set; }
        public int ErrNo { get; set; }
    }
}
