/*
 * Wraps a list of status items in result. The constructor creates that list empty, so result is
 * not null right after construction, though the setter can still replace it. Each item is a flat
 * bag of flags, strings and integer counters with no logic of its own.
 */
using System.Collections.Generic;

namespace ViewModels.Integration
{
    public class BWSStatusViewModel
    {
        public List<BWSStatusItemViewModel> result { get; set; }

        public BWSStatusViewModel()
        {
            // Starting with an empty list lets callers loop over result without a null check when
            // nothing fills it.
            result = new List<BWSStatusItemViewModel>();
        }
    }

    public class BWSStatusItemViewModel
    {
        public bool logado { get; set; }
        public string statusServer { get; set; }
        public string statusWApp { get; set; }
        public bool whatsAppCarregado { get; set; }
        public string qrcodeB64 { get; set; }
        public string numeroConectado { get; set; }
        public int msgEnviadas { get; set; }
        public int msgAguardandoEnvio { get; set; }
        public int pausaMinSegundos { get; set; }
        public int pausaMaxSegundos { get; set; }
        public int dormirQtdMsg { get; set; }
        public int dormirTempoSegundos { get; set; }
        public int tempoMinutosPausaRespAuto { get; set; }
    }
}
