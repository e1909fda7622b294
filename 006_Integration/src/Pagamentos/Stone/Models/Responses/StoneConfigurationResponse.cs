/*
 * Configuration endpoint reply: success flag, error and message, and the POS control settings as
 * stored.
 */
using Integration.Pagamentos.Stone.Models.Domains;

namespace Integration.Pagamentos.Stone.Models.Responses
{
    public class StoneConfigurationResponse
    {
        public object error { get; set; }
        public bool success { get; set; }
        public object msg { get; set; }
        public PosControlConfiguration pos_control_configuration { get; set; }
    }
}
