/*
 * Carries an answer set: a string Id plus a list of answers, each tying a PerguntaId to a text
 * answer, and the list starts empty.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.CRM
{
    public class AvaliarViewModel
    {
        public AvaliarViewModel()
        {
            Respostas = new List<AvaliarRespostaViewModel>();
        }
        public String Id { get; set; }
        public List<AvaliarRespostaViewModel> Respostas { get; set; }
    }
    public class AvaliarRespostaViewModel
    {
        public long PerguntaId { get; set; }
        public String Resposta { get; set; }
    }
}
