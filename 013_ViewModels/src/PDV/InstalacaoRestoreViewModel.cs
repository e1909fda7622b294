/*
 * Four fields describing one file entry: a name, a file name and two short ids.
 */
namespace ViewModels.PDV
{
    public class InstalacaoRestoreViewModel
    {
        public string Name { get; set; }
        public short FileID { get; set; }
        public string FileName { get; set; }
        public short GroupId { get; set; }
    }
}
