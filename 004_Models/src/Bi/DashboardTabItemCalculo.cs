/*
 * Entity for the Bi.DashboardTabItemCalculo table, one ordered term of a calculation. Its optional
 * IDs link the term to an item model, an item field or a result field. Tipo decides how Valor is
 * read, and ValorTexto turns the term into display text.
 */
namespace Models.Bi
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Bi.DashboardTabItemCalculo")]
    public class DashboardTabItemCalculo
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public Nullable<long> DashboardTabItemModeloID { get; set; }
        public Nullable<long> DashboardTabItemCampoID { get; set; }
        public Nullable<long> DashboardResultadoCampoID { get; set; }
        public byte Tipo { get; set; }
        /// <summary>
        /// A byte, so sequence numbers run from 0 to 255.
        /// </summary>
        public byte Sequencia { get; set; }
        public byte ModeloAgrupamento { get; set; }
        public string Valor { get; set; }
        [NotMapped]
        public string ValorTexto
        {
            get
            {
                // Typed-in term: Valor is shown as it is.
                if(Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Digitado)
                {
                    return this.Valor;
                }
                else if(Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Resultado)
                {
                    // Needs the DashboardResultadoCampo navigation loaded; when it is null the
                    // text falls back to "Campo".
                    if (this.DashboardResultadoCampo != null)
                        return this.DashboardResultadoCampo.NomeExibir;
                    return "Campo";
                }
                else if (Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Funcao)
                {
                    // If Valor is not an integer, TryParse leaves 0. So Valor "abc" shows the
                    // description for Funcoes value 0, and Valor "2" shows the one for value 2.
                    int val = 0;
                    int.TryParse(Valor, out val);

                    return Enumerador.GenericEnum<Enumerador.Bi.Funcoes>.GetDescription(val);
                }
                // Any other Tipo yields an empty string.
                return "";
            }
        }

        public virtual DashboardTabItemModelo DashboardTabItemModelo { get; set; }
        public virtual DashboardTabItemCampo DashboardTabItemCampo { get; set; }
        public virtual DashboardResultadoCampo DashboardResultadoCampo { get; set; }

        /// <summary>
        /// Not stored; carries the result field GUID as text beside the numeric
        /// DashboardResultadoCampoID.
        /// </summary>
        [NotMapped]
        public string DashboardResultadoCampoGUID { get; set; }
    }
}
