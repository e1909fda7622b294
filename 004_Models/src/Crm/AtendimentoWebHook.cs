/*
 * Maps a CRM.AtendimentoWebHook row holding JSON text per EmpresaID and EstabelecimentoID, with an
 * Integrado flag and an optional AtendimentoID; it declares no navigations, so related rows must
 * be queried by ID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ViewModels;
using Models.Seguranca;

namespace Models.Crm
{
    [Table("CRM.AtendimentoWebHook")]
    public class AtendimentoWebHook
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public byte Tipo { get; set; }
        public bool Integrado { get; set; }
        public long? AtendimentoID { get; set; }
        public string JSON { get; set; }
    }
}
