/*
 * Two flat message shapes. Both hold target_id and message, and only BWSViewModel adds
 * arquivoToken.
 */
namespace ViewModels.Integration
{
    public class BWSViewModel
    {
        public string target_id { get; set; }

        public string message { get; set; }

        public string arquivoToken { get; set; }
    }

    public class BWSSemUploadViewModel
    {
        public string target_id { get; set; }

        public string message { get; set; }
    }
}
