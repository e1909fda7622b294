/*
 * Holds registration data as plain settable properties: contact name, email and phone, app version
 * and name, and the company's name and address.
 */
using System;

namespace Deployment
{
    public class RegistroApp
    {
        /// <summary>
        /// Kept as text rather than System.Guid, so it is neither parsed nor validated here.
        /// </summary>
        public string Guid { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public int Versao { get; set; }
        public string Aplicacao { get; set; }
        public string EmpresaNome { get; set; }
        public string EmpresaCEP { get; set; }
        public string EmpresaLogradouro { get; set; }
        public string EmpresaNumero { get; set; }
        public string EmpresaBairro { get; set; }
        public string EmpresaComplemento { get; set; }
        /// <summary>
        /// The only nullable property: int? lets the municipality id be absent.
        /// </summary>
        public int? EmpresaMunicipioID { get; set; }
    }
}
