/*
 * List of available POS links; the constructor starts the list empty, so it stays non-null unless
 * the JSON sets it to null.
 */
using Integration.Pagamentos.Stone.Models.Domains;
using System.Collections.Generic;

namespace Integration.Pagamentos.Stone.Models.List
{
    public class StonePosListResponse
    {
        public StonePosListResponse()
        {
            available_pos_list = new List<PosLink>();
        }

        public bool success { get; set; }
        public object error { get; set; }
        public object msg { get; set; }
        public List<PosLink> available_pos_list { get; set; }
    }
}
