/*
 * Holds a set of byte codes and a logging helper that serializes any object to JSON with
 * Newtonsoft.Json and writes it at NLog's Info level.
 */
using Newtonsoft.Json;
using NLog;

namespace Infra.Information
{
    /// <summary>
    /// Twelve distinct byte constants, numbered 1 through 12.
    /// </summary>
    public class LicencaConstante
    {
        public const byte Estabelecimentos = 1;
        public const byte Usuarios = 2;
        public const byte IzzyPDVWeb = 3;
        public const byte IzzyPDVDesktop = 4;
        public const byte WizaPOS = 5;
        public const byte MyHouse = 6;
        public const byte IzzyPDVMobile = 7;
        public const byte IPOSSelfService = 8;
        public const byte IntegradorIPOS = 9;
        public const byte AutoAtendimento = 10;
        public const byte IStock = 11;
        public const byte Manifesto = 12;
    }

    public static class NLogIW
    {
        /// <summary>
        /// Any failure while getting the logger, serializing or writing is swallowed, so this call
        /// never throws to its caller.
        /// </summary>
        public static void Info(object objeto)
        {
            try
            {
                Logger logger = LogManager.GetCurrentClassLogger();
                string logString = JsonConvert.SerializeObject(objeto);
                logger.Info(logString);
            }
            catch { }
        }
    }
}
