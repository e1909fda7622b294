/*
 * Builds a batch text from one type 1 record, any number of type 2 records and a closing type 9
 * record, written in that order with one line each. Callers fill NFS_Registro_Tipo_1 and the
 * NFS_Registro_Tipo_2 list first, then call ToString, which also sets the line count in the type 9
 * record. The two helpers strip separators and pad text to a fixed width.
 */
using System.Collections.Generic;
using System.Text;

namespace Models.Fiscal
{
    public class NFS_Registro
    {
        /// <summary>
        /// All three parts start non-null, so ToString works on a fresh instance. An empty list
        /// still gives a type 1 line and a type 9 line.
        /// </summary>
        public NFS_Registro()
        {
            NFS_Registro_Tipo_1 = new NFS_Registro_Tipo_1();
            NFS_Registro_Tipo_2 = new List<NFS_Registro_Tipo_2>();
            NFS_Registro_Tipo_9 = new NFS_Registro_Tipo_9();
        }

        public NFS_Registro_Tipo_1 NFS_Registro_Tipo_1 { get; set; }

        public List<NFS_Registro_Tipo_2> NFS_Registro_Tipo_2 { get; set; }

        public NFS_Registro_Tipo_9 NFS_Registro_Tipo_9 { get; set; }

        public override string ToString()
        {
            var builder = new StringBuilder();

            // Each record's text already ends in character 13, and AppendLine then adds
            // Environment.NewLine after it.
            builder.AppendLine(NFS_Registro_Tipo_1.ToString());

            foreach (var item in NFS_Registro_Tipo_2)
            {
                builder.AppendLine(item.ToString());
            }

            // This overwrites any value a caller set, on every call. It is the type 2 count plus
            // one, so three type 2 records give "4", which the type 9 record writes as "0000004".
            NFS_Registro_Tipo_9.NumeroLinhas = (NFS_Registro_Tipo_2.Count + 1).ToString();

            builder.AppendLine(NFS_Registro_Tipo_9.ToString());

            return builder.ToString();
        }

        /// <summary>
        /// Removes '.' and ',' and then left-pads with zeros to len characters. A null argument
        /// throws on ToString.
        /// </summary>
        public string FillWithZero(object texto, int len)
        {
            string zeros = "";

            texto = texto.ToString().Replace(".", "").Replace(",", "");

            for (int i = 0; i < len - texto.ToString().Length; i++)
            {
                zeros += "0";
            }

            return string.Format("{0}{1}", zeros, texto);
        }

        /// <summary>
        /// Right-pads with blanks after removing '.' and ',', so 2 characters with len 5 give 5
        /// characters.
        /// </summary>
        public string FillWithBlanck(object texto, int len)
        {
            string brancos = "";

            texto = texto.ToString().Replace(".", "").Replace(",", "");

            for (int i = 0; i < len - texto.ToString().Length; i++)
            {
                brancos += " ";
            }

            return string.Format("{0}{1}", texto, brancos);
        }
    }
}
