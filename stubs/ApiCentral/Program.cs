// Stand-in for the central server's API (not available): starts ServidorApi at the addresses of its
// App.config and prints what the till's first-run form (FormConfiguracao) asks for.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Infra.Security;

namespace ApiCentral
{
    internal static class Program
    {
        /// <summary>Arguments, both optional: the API's address, the data folder.</summary>
        static void Main(string[] args)
        {
            var configuracao = ConfigurationManager.AppSettings;
            var endereco = args.Length > 0 ? args[0] : configuracao["EnderecoApi"];
            var pasta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, args.Length > 1 ? args[1] : configuracao["PastaDados"]);
            using (var servidor = new ServidorApi(pasta, configuracao["Senha"], endereco, configuracao["EnderecoDFe"]))
            {
                var empresa = servidor.Registros("SincronizaEmpresa").First();
                var usuario = servidor.Registros("SincronizaUsuario").First();
                Console.WriteLine($"API central (stand-in) em {endereco} e {configuracao["EnderecoDFe"]}, dados em {pasta}");
                Console.WriteLine($"Empresa: {empresa["Nome"]} / Estabelecimento: {empresa["Estabelecimento"][0]["Nome"]}");
                Console.WriteLine("Para o primeiro início do sincronizador (FormConfiguracao):");
                Console.WriteLine("Empresa (hash): " + Cryptography.Codificar((string)empresa["GUID"]));
                Console.WriteLine("Estabelecimento (hash): " + Cryptography.Codificar((string)empresa["Estabelecimento"][0]["GUID"]));
                // The till joins its paths to this address with '/', so it goes without the trailing one.
                Console.WriteLine("Endereço da API (hash): " + Cryptography.Codificar(endereco.TrimEnd('/')));
                Console.WriteLine("Usuário (e-mail): " + usuario["Email"]);
                Console.WriteLine("Senha: a de App.config (Senha)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
