// Stand-in for Katana's Microsoft.Owin: the per-request context, reduced to its environment
// dictionary, where per-request objects (such as the EF context) are kept by key.
using System;
using System.Collections.Generic;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IDictionary<string, object> Environment { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext() : this(new Dictionary<string, object>(StringComparer.Ordinal)) { }

        public OwinContext(IDictionary<string, object> environment)
        {
            if (environment == null) throw new ArgumentNullException("environment");
            Environment = environment;
        }

        public IDictionary<string, object> Environment { get; private set; }

        public T Get<T>(string key)
        {
            object valor;
            return Environment.TryGetValue(key, out valor) ? (T)valor : default(T);
        }

        public IOwinContext Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }
    }
}
