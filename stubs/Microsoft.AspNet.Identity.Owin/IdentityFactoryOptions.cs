// Stand-in for ASP.NET Identity 2's Owin glue (Microsoft.AspNet.Identity.Owin): the options a
// per-request manager factory receives, and typed access to objects kept in the Owin context.
using System;
using Microsoft.Owin;

namespace Microsoft.AspNet.Identity.Owin
{
    public class IdentityFactoryOptions<T> where T : IDisposable
    {
    }

    public static class OwinContextExtensions
    {
        private static string Chave<T>() { return "AspNet.Identity.Owin:" + typeof(T).AssemblyQualifiedName; }

        public static T Get<T>(this IOwinContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            return context.Get<T>(Chave<T>());
        }
    }
}
