/*
 * Entity for table Movimentacao.TrocaDevolucaoMotivo: a named, company-scoped motive with a status
 * and a Destino flag. It may name a destination establishment and sector, and it holds a set of
 * TrocaDevolucaoMotivoEstabelecimento links.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Movimentacao;

namespace Models.Movimentacao
{
    [Table("Movimentacao.TrocaDevolucaoMotivo")]
    public class TrocaDevolucaoMotivo
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public byte Status { get; set; }
        public int EmpresaID { get; set; }

        public String Nome { get; set; }
        /// <summary>
        /// Stored beside the two nullable destination IDs; this class does not tie the flag to
        /// whether they are set, so any combination can be saved.
        /// </summary>
        public bool Destino { get; set; }

        public Nullable<long> DestinoEstabelecimentoID { get; set; }
        public Nullable<long> DestinoSetorID { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento DestinoEstabelecimento { get; set; }
        public virtual Models.Estoque.Setor DestinoSetor { get; set; }
        public virtual ICollection<TrocaDevolucaoMotivoEstabelecimento> TrocaDevolucaoMotivoEstabelecimento { get; set; }


        public TrocaDevolucaoMotivo()
        {
            // Empty, never null, on a new motive.
            TrocaDevolucaoMotivoEstabelecimento = new HashSet<TrocaDevolucaoMotivoEstabelecimento>();
        }

        /// <summary>
        /// Not stored; this text and DestinoSetorGuid sit next to the destination IDs only while in
        /// memory.
        /// </summary>
        [NotMapped]
        public string DestinoEstabelecimentoGuid { get; set; }

        [NotMapped]
        public string DestinoSetorGuid { get; set; }
    }
}
