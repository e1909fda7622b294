/*
 * Data shapes for a task board. AgilidadeBoardViewModel carries a result flag, a Dados header with
 * its FluxoTrabalhoParametros display switches, and a list of VmProcessosFluxoTrabalho columns
 * that each hold their own VmTarefa cards. Beside the per-column lists it also keeps a flat
 * vmTarefa list. A card's ProcessoID is the field that matches it to a column's ProcessoID. Dates
 * and times on Dados and VmTarefa are held as strings, so any formatting happens before they are
 * set.
 */
using System.Collections.Generic;

namespace ViewModels.CRM.AgilidadeBoard
{
    /// <summary>
    /// All flags default to false, so any flag left unset reads as off.
    /// </summary>
    public class FluxoTrabalhoParametros
    {
        public bool MostrarDataHoraAtendimento { get; set; }
        public bool MostrarIconeLinhaTempo { get; set; }
        public bool MostrarIconePrioridade { get; set; }
        public bool MostrarIconeTotaisCheckList { get; set; }
        public bool MostrarIconeTotaisComentarios { get; set; }
        public bool MostrarIconeTotaisMembros { get; set; }
        public bool MostrarIniciaisResponsavel { get; set; }
        public bool MostrarParticipante { get; set; }
        public bool MostrarTempoConcluirTarefa { get; set; }
        public bool TemLigacaoComOutroFluxoTrabalho { get; set; }
        public bool MostrarPrevisaoConclusao { get; set; }
    }

    public class Dados
    {
        public int ID { get; set; }
        public string GUID { get; set; }
        public string Cor { get; set; }
        public string Nome { get; set; }
        public string Periodo { get; set; }
        public string Inclusao { get; set; }
        public int TotalEtapas { get; set; }
        public int TotalColaboradores { get; set; }
        public int TotalTarefas { get; set; }
        public string TamanhoColuna { get; set; }
        public bool ModeloDocumento { get; set; }
        public string ModeloDocumentoGuid { get; set; }
        public int percentCompletion { get; set; }
        public FluxoTrabalhoParametros fluxoTrabalhoParametros { get; set; }
    }

    public class VmProcessosFluxoTrabalho
    {
        /// <summary>
        /// The list starts empty rather than null, so cards can be added to a new column without a
        /// null check.
        /// </summary>
        public VmProcessosFluxoTrabalho()
        {
            vmTarefa = new List<VmTarefa>();
        }
        public long ProcessoID { get; set; }
        public string GUID { get; set; }
        public string Nome { get; set; }
        public string Cor { get; set; }
        public bool InicializaTarefa { get; set; }
        public bool ModeloDocumento { get; set; }
        public string ModeloDocumentoGuid { get; set; }
        public List<VmTarefa> vmTarefa { get; set; }
    }

    public class Image
    {
        public string path { get; set; }
        public string filename { get; set; }
    }

    public class VmTarefa
    {
        public long   ID { get; set; }
        public string GUID { get; set; }
        /// <summary>
        /// Ties the card to a column through VmProcessosFluxoTrabalho.ProcessoID.
        /// </summary>
        public long ProcessoID { get; set; }
        public string Titulo { get; set; }
        public string Participante { get; set; }
        public string Alocador { get; set; }
        public string Sigla { get; set; }
        public string Edicao { get; set; }
        public string EdicaoHora { get; set; }
        public string Conclusao { get; set; }
        public string PrevisaoConclusao { get; set; }
        /// <summary>
        /// Nullable, so a card without a priority holds null here rather than zero.
        /// </summary>
        public long? PrioridadeID { get; set; }
        public int Temporestante { get; set; }        
        public string PrioridadeNome { get; set; }
        public string PrioridadeCor { get; set; }
        public bool Concluido { get; set; }
        public string Responsavel { get; set; }
        public int comentarios { get; set; }
        public int checklist { get; set; }
        public int TarefaAlocadores { get; set; }
        /// <summary>
        /// Image keeps a path and a file name as separate strings, and stays null unless assigned.
        /// </summary>
        public Image Image { get; set; }
    }


    public class AgilidadeBoardViewModel
    {
        /// <summary>
        /// Both lists start empty, so a board with no columns or cards still holds empty lists
        /// instead of null.
        /// </summary>
        public AgilidadeBoardViewModel()
        {
            vmProcessosFluxoTrabalho = new List<VmProcessosFluxoTrabalho>();
            vmTarefa = new List<VmTarefa>();
        }

        public bool retorno { get; set; }
        public Dados dados { get; set; }
        public List<VmProcessosFluxoTrabalho> vmProcessosFluxoTrabalho { get; set; }
        public List<VmTarefa> vmTarefa { get; set; }
    }
}
