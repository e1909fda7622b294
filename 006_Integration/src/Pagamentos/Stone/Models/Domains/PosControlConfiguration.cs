/*
 * POS control settings sent to and returned by the configuration endpoint, tied to one
 * establishment. Several switches are typed int and others bool, so each must be set with the type
 * declared here. instruction_activation_time is how long a request stays active when nothing acts
 * on it.
 */
namespace Integration.Pagamentos.Stone.Models.Domains
{
    public class PosControlConfiguration
    {
        public string establishment_id { get; set; }
        public int use_without_pos_config { get; set; }
        public bool activate_linked_pos_config { get; set; }
        public int activate_unlinked_and_linked_pos_config { get; set; }
        public int activate_single_information_automatic_select { get; set; }
        public int activate_dispose_transaction_any_pos { get; set; }
        public int lock_app { get; set; }
        public bool view_error_request { get; set; }
        public bool display_view_cancel_pre_transaction { get; set; }
        public int instruction_activation_time { get; set; }
        public string pos_configuration_control_id { get; set; }

    }
}
