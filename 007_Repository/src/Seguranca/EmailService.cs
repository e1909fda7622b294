using System.Threading.Tasks;
using Microsoft.AspNet.Identity;

namespace Repository.Seguranca
{
    /// <summary>
    /// Message service registered for the e-mail two-factor provider. Sending completes at once
    /// with no delivery.
    /// </summary>
    public class EmailService : IIdentityMessageService
    {
        public Task SendAsync(IdentityMessage message)
        {
            // Plug in your email service here to send an email.
            return Task.FromResult(0); // Retornar enquanto
        }
    }
}
