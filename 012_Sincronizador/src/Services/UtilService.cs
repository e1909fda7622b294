using System.Configuration;
using System.Net;

namespace Sincronizador.Services
{
    public static class UtilService
    {
        /// <summary>
        /// True when a web request to the address of the appSettings key EnderecoVerificaInternet gets
        /// an answer within five seconds; any failure means offline.
        /// </summary>
        public static bool VerificaInternet()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["EnderecoVerificaInternet"]);
                request.Method = "HEAD";
                request.Timeout = 5000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
