/*
 * Carries one administrator's login name and email as a plain model.
 */
namespace QuasaLia.WAModel.Management
{
    public class Administrators
    {
        public string LoginName { get; set; }

        public string Email { get; set; }
    }
}
