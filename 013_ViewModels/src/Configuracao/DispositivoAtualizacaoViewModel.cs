/*
 * Shapes the data for sending updates to devices. There is a version record with GUID, version and
 * link, and a listing row per device with its current version and a Marcado selection flag. The
 * third shape is a send request that names environment, type, version, company and establishment
 * along with the chosen rows.
 */
using Infra.Resource;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Configuracao
{
    public class DispositivoAtualizacaoViewModel
    {
        public string GUID { get; set; }
        public string Versao { get; set; }
        public string Link { get; set; }
    }

    /// <summary>
    /// Lista de dispositivos para atualizar
    /// </summary>
    public class DispositivoAtualizacaoListagemViewModel
    {
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public string Nome { get; set; }

        public string EstabelecimentoNome { get; set; }
        public int EmpresaId { get; set; }
        public long EstabelecimentoId { get; set; }

        public string VersaoAtual { get; set; }

        public Boolean Marcado { get; set; }
    }

    public class DispositivoAtualizacaoEnviarViewModel
    {

        public DispositivoAtualizacaoEnviarViewModel()
        {
            // Starts empty, so a request built without devices holds an empty list rather than
            // null.
            Dispositivos = new List<DispositivoAtualizacaoListagemViewModel>();
        }
        public long AmbienteId { get; set; }
        public byte Tipo { get; set; }
        public int VersaoId { get; set; }
        public int EmpresaId { get; set; }
        public long EstabelecimentoId { get; set; }
        public List<DispositivoAtualizacaoListagemViewModel> Dispositivos { get; set; }

    }
}
