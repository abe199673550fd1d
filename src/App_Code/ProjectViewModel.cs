/*
 * Holds a project's creation code, category id and user id.
 */
namespace QuasaLia.WAModel.ViewModels
{
    public class ProjectViewModel
    {
        public string CreationCode { get; set; }

        public int CategoryId { get; set; }

        public int ProjectUserId { get; set; }
    }
}
