using System.Threading.Tasks;
using Microsoft.AspNet.Identity;

namespace Repository.Seguranca
{
    public class SmsService : IIdentityMessageService
    {
        /// <summary>
        /// Message service registered for the phone two-factor provider. It completes immediately
        /// without sending anything.
        /// </summary>
        public Task SendAsync(IdentityMessage message)
        {
            // Plug in your sms service here to send a text message.
            return Task.FromResult(0);
        }
    }
}
