using System.Net;

namespace Sincronizador.Services
{
    public static class UtilService
    {
        /// <summary>
        /// True when a web request gets an answer within five seconds; any failure means offline.
        /// </summary>
        public static bool VerificaInternet()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("http://www.google.com");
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
