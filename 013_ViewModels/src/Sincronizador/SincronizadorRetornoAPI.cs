/*
 * Return shape pairing a GUID with a numeric ID.
 */
using System;

namespace ViewModels.Sincronizador
{
    public class SincronizadorRetornoAPI
    {
        public Guid GUID { get; set; }
        public long ID { get; set; }
    }
}
