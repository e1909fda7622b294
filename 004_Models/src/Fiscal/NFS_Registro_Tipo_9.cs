/*
 * Formats the closing type 9 record: "9", then NumeroLinhas zero-padded to 7 characters, then a
 * carriage return.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.Fiscal
{
    public class NFS_Registro_Tipo_9 : RegistroBase
    {
        private const char CarriageReturn = (char)013;
        private const char CarriageN = (char)10;

        public NFS_Registro_Tipo_9()
        {
            TipoRegistro = "9";
        }

        public string TipoRegistro { get; set; }

        /// <summary>
        /// Set by NFS_Registro.ToString before output. If left null, FillWithZero throws.
        /// </summary>
        public string NumeroLinhas { get; set; }

        public override string ToString()
        {
            return string.Format("{0}{1}{2}", TipoRegistro, FillWithZero(NumeroLinhas, 7), CarriageReturn);
        }
    }
}
