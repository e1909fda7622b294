/*
 * Generic result: a success flag, a message, an id and an optional exception.
 */
using Infra.Resource;
using System;

namespace ViewModels.Configuracao
{
    public class ObjetoRetornoViewModel
    {
        public Boolean retorno { get; set; }
        public String mensagem { get; set; }
        public Int64 id { get; set; }
        public Exception ex { get; set; }
    }
}
