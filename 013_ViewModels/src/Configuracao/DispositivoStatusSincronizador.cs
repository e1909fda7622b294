/*
 * Pairs a device GUID and an establishment GUID with a CaixasQtdePendentes count.
 */
using System;

namespace ViewModels.Configuracao
{
    public class DispositivoStatusSincronizador
    {
        public Guid GUID { get; set; }
        public Guid EstabelecimentoGUID { get; set; }
        public int CaixasQtdePendentes { get; set; }
    }
}
