/*
 * Declares a DAL that takes a menu string and returns JSON text together with a path-and-file
 * string.
 */
namespace GardeTro.Dal
{
    public interface IMenuCardJSONInfoDal
    {
        MenuCardJSONInfoDto Fetch(string menu);
    }

    public class MenuCardJSONInfoDto
    {
        public string JsonResult { get; set; }
        public string PathAndFile { get; set; }
    }
}
