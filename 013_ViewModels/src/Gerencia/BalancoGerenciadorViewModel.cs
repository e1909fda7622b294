/*
 * Display row pairing company and establishment names with a situation byte and an inclusion time.
 * SituacaoNome looks the byte up in CargaTrabalhoSituacao on each read, and InclusaoFormatado
 * drops the seconds.
 */
using Enumerador;
using Enumerador.Gerencia;
using Enumerador.Jobs;
using System;
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Gerencia
{
    public class BalancoGerenciadorViewModel
    {
        public BalancoGerenciadorViewModel()
        {
        }
        public string EmpresaNome { get; set; }
        public string EstabelecimentoNome { get; set; }
        public byte Situacao { get; set; }
        public DateTime Inclusao { get; set; }
        public string SituacaoNome { get { return GenericEnum<CargaTrabalhoSituacao>.GetDescription((int)Situacao); } }
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm"); } }
    }
}
