/*
 * Holds one value line of a MetaProjecao, optionally narrowed to an Estabelecimento and a
 * PlanoConta, and derives display text from its bytes and date. Tipo becomes a weekday name,
 * Modalidade goes through the VendaModalidade enum description, and Data is formatted according to
 * the parent's Detalhe.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Enumerador.Movimentacao;
    using ViewModels;

    public class MetaProjecaoItem
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long MetaProjecaoID { get; set; }
        public long? EstabelecimentoID { get; set; }
        public long? PlanoContaID { get; set; }
        public byte Modalidade { get; set; }
        public byte Tipo { get; set; }
        public Nullable<System.DateTime> Data { get; set; }
        public decimal Valor { get; set; }

        public virtual MetaProjecao MetaProjecao { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual Financeiro.PlanoConta PlanoConta { get; set; }

        [NotMapped]
        public string DiaSemana
        {
            // Tipo 0 to 5 map to Domingo through Sexta-Feira; every other value, 6 or any larger
            // byte, falls through to Sábado.
            get
            {
                if (Tipo == 0)
                {
                    return "Domingo";
                }
                if (Tipo == 1)
                {
                    return "Segunda-Feira";
                }
                if (Tipo == 2)
                {
                    return "Terça-Feira";
                }
                if (Tipo == 3)
                {
                    return "Quarta-Feira";
                }
                if (Tipo == 4)
                {
                    return "Quinta-Feira";
                }
                if (Tipo == 5)
                {
                    return "Sexta-Feira";
                }
                return "Sábado";
            }
        }

        [NotMapped]
        public string ModalidadeNome
        {
            // The byte is passed straight to GenericEnum, so it is read as a VendaModalidade
            // value.
            get{ return Enumerador.GenericEnum<VendaModalidade>.GetDescription(Modalidade); }
        }

        [NotMapped]
        public string DataFormatada
        {
            get
            {
                // Both Data and a loaded MetaProjecao are needed; without either one the text is
                // empty.
                if (Data.HasValue && this.MetaProjecao != null)
                {
                    // Detalhe 3 gives month and year only and Detalhe 0 the full day, while any
                    // other Detalhe falls to the empty string; the '/' in these formats is the
                    // current culture's date separator.
                    if (this.MetaProjecao.Detalhe == 3)
                    {
                        return Data.Value.ToString("MM/yyyy");
                    }
                    if (this.MetaProjecao.Detalhe == 0)
                    {
                        return Data.Value.ToString("dd/MM/yyyy");
                    }
                }
                return "";
            }
        }
    }
}
