/*
 * One page of establishments, with the paging counters page, page_amount, record_per_page and
 * total_records, plus the success, error and msg fields shared with the other replies.
 */
using Integration.Pagamentos.Stone.Models.Domains;
using System.Collections.Generic;

namespace Integration.Pagamentos.Stone.Models.List
{
    public class StoneEstablishmentsListResponse
    {
        public object error { get; set; }
        public bool success { get; set; }
        public object msg { get; set; }
        public int page { get; set; }
        public int page_amount { get; set; }
        public int record_per_page { get; set; }
        public int total_records { get; set; }
        public List<Establishment> establishments { get; set; }
    }
}
