/*
 * Wraps a list named data that the constructor creates empty, so it starts with zero items rather
 * than null.
 */
using System.Collections.Generic;

namespace ViewModels.Integration
{
    public class FixpayConsultByDateViewModel
    {
        public FixpayConsultByDateViewModel()
        {
            data = new List<FixpayConsultByDateItemViewModel>();
        }
        public List<FixpayConsultByDateItemViewModel> data { get; set; }
    }
}
