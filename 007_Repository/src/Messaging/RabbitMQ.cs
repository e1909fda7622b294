using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using RabbitMQ.Client;
using ViewModels.Configuracao;

namespace Messaging
{
    /// <summary>
    /// Publishes sync data to the tills through the broker at the address of PainelControleMovimentacao
    /// (CaixaSincronizacaoRabbit, an amqp:// URI). Each destination reads the queue named by its GUID
    /// (lower case) and dispatches on the routing key, so every message goes to an exchange of that
    /// GUID bound to the queue with the key (chave, e.g. "medida"); the body is the data as JSON.
    /// </summary>
    public static class RabbitMQ
    {
        /// <summary>
        /// Sends to every destination; true when all were published. A failure gives false, or is
        /// thrown when lancarErro is set (the resend marks the message as sent only when it returns).
        /// </summary>
        public static bool Enviar(object dados, string endereco, List<RabbitPorViewModel> destinos, string chave, bool lancarErro)
        {
            try
            {
                var corpo = Encoding.UTF8.GetBytes(dados as string ?? JsonConvert.SerializeObject(dados));
                var factory = new ConnectionFactory { Uri = new Uri(endereco), RequestedHeartbeat = 30 };

                using (var connection = factory.CreateConnection())
                using (var channel = connection.CreateModel())
                {
                    foreach (var destino in destinos)
                    {
                        var fila = destino.GUID.ToString().ToLower();
                        channel.QueueDeclare(fila, false, false, false, null);
                        channel.ExchangeDeclare(fila, ExchangeType.Direct, false, false, null);
                        channel.QueueBind(fila, fila, chave, null);

                        var propriedades = channel.CreateBasicProperties();
                        propriedades.ContentType = "application/json";
                        channel.BasicPublish(fila, chave, propriedades, corpo);
                    }
                }

                return true;
            }
            catch
            {
                if (lancarErro)
                    throw;

                return false;
            }
        }

        /// <summary>Sends an update of a register (chave names it) to the destinations; failures are thrown.</summary>
        public static void Atualiza(object dados, string endereco, List<RabbitPorViewModel> destinos, string chave)
        {
            Enviar(dados, endereco, destinos, chave, true);
        }
    }
}
