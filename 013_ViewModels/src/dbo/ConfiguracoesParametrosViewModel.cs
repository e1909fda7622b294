using System;
using System.ComponentModel.DataAnnotations;
using Enumerador;
using Infra;

namespace ViewModels.dbo
{
    /// <summary>
    /// Point-of-sale settings sent to a device, covering audit, permission checks, third-party
    /// integration and where service labels are printed.
    /// </summary>
    public class ConfiguracoesParametrosViewModel
    {
        public ConfiguracoesParametrosViewModel()
        {
            // Data starts at the local clock time of construction, so an instance that is never
            // assigned still carries a date.
            Data = DateTime.Now;
        }
        /// <summary>
        /// Cria Auditoria no PDV
        /// </summary>
        public bool CriarAuditoriaPDV { get; set; }
        /// <summary>
        /// Dispositivo Id
        /// </summary>
        public int DispositivoId { get; set; }
        /// <summary>
        /// Caixa Id
        /// </summary>
        public long CaixaId { get; set; }
        /// <summary>
        /// Só pergunta quando já no programa
        /// </summary>
        public bool Sincronizador { get; set; }
        /// <summary>
        /// Usuario Id do sistema
        /// </summary>
        public string UsuarioId { get; set; }
        /// <summary>
        /// deverar ser validado quando o programa exigir que na troca do colaborador na tela do programa que digite o pin para checar se o colaborador tem permissão de executar determinada operação
        /// </summary>
        public bool ValidarPermissao { get; set; }
        /// <summary>
        /// Colaborador
        /// </summary>
        public long PessoaId { get; set; }
        /// <summary>
        /// não quer integrar com aplicativo de terceiros tipo iFood, TrayCommerce
        /// </summary>
        public bool NaoIntegrarComAplicativoTerceiro { get; set; }
        /// <summary>
        /// Data atual
        /// </summary>
        public DateTime Data { get; set; }
        /// <summary>
        /// destinar etiquetas de atendimentos em determinada impressora
        /// </summary>
        public bool AtendimentoDestino { get; set; }
        /// <summary>
        /// Tipo de destino: Rede, USB
        /// </summary>
        public byte AtendimentoDestinoTipo { get; set; }
        /// <summary>
        /// Localização no disco caso o tipo seja USB
        /// </summary>
        public string Localizacao { get; set; }
    }
}
