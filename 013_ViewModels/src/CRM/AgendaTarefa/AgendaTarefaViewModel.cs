using System;

namespace ViewModels.CRM.AgendaTarefa
{
    /// <summary>
    /// Inicia nova tarefa
    /// </summary>
    public class AgendaTarefaViewModel
    {
        /// <summary>
        /// Fluxo de Trabalho
        /// </summary>
        public long FluxoTrabalhoID { get; set; }

        /// <summary>
        /// Presente no processo de fluxo de trabalho
        /// </summary>
        public long ProcessoID { get; set; }

        /// <summary>
        /// Pessoa
        /// </summary>
        public long PessoaID { get; set; }

        /// <summary>
        /// Quem colocou a tarefa
        /// </summary>
        public long AlocadorID { get; set; }

        /// <summary>
        /// Data de inicio
        /// </summary>
        public DateTime Inicio { get; set; }

        /// <summary>
        /// Data de fim
        /// </summary>
        public DateTime Fim { get; set; }

        /// <summary>
        /// Não recorrente, recorrente diário, recorrente semanal, recorrente anual
        /// </summary>
        public byte Tipo { get; set; }
    }
}
