/*
 * Shapes a task with its participant, workflow and process names and a list of comments, which
 * starts empty. Each comment keeps its date and its time as separate preformatted strings.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.CRM
{
    public class TarefaViewModel
    {
        public TarefaViewModel()
        {
            TarefaComentario = new List<TarefaComentarioViewModel>();
        }

        public long ID { get; set; }
        public string Titulo { get; set; }
        public Boolean Concluido { get; set; }
        public String Participante { get; set; }
        public String FluxoTrabalho { get; set; }
        public String Processo { get; set; }
        public List<TarefaComentarioViewModel> TarefaComentario { get; set; }
    }

    public class TarefaComentarioViewModel
    {
        public long ID { get; set; }
        public String Participante { get; set; }
        public String Data { get; set; }
        public String Hora { get; set; }
        public String Conteudo { get; set; }
    }
}
