/*
 * Wraps a Redis connection and stores objects as JSON strings under Redis keys. The constructor
 * parses a four-part connection string, builds the client options once, and defers the actual
 * connect until the first use of Connection or Database. The get, set and delete methods all go
 * through Database, so they share one multiplexer per instance.
 */
using Newtonsoft.Json;
using StackExchange.Redis;
using System;

namespace Integration.Caching
{
    public class CachingService
    {
        private Lazy<IConnectionMultiplexer> _connection;
        private int _dbIndex;

        /// <summary>
        /// Expects exactly "host=...;port=...;user=...;password=..." in that order, for example
        /// "host=cache;port=6380;user=u;password=p" gives host "cache" and port 6380; fewer than
        /// four segments throws IndexOutOfRangeException, and a non-numeric port throws
        /// FormatException.
        /// </summary>
        public CachingService(string conexao, int dbIndex = -1)
        {
            string[] arrayConexao = conexao.Split(';');
            string host = arrayConexao[0].Replace("host=", "");
            int port = Convert.ToInt32(arrayConexao[1].Replace("port=", ""));
            string user = arrayConexao[2].Replace("user=", "");
            string password = arrayConexao[3].Replace("password=", "");

            ConfigurationOptions configuration = GetConfigurationOptions(host, port, user, password);

            _dbIndex = dbIndex;

            // Lazy with its default thread-safe mode runs Connect once, on first access; if
            // Connect throws, that exception is cached and rethrown on every later access.
            _connection = new Lazy<IConnectionMultiplexer>(delegate
            {
                return ConnectionMultiplexer.Connect(configuration);
            });
        }

        public IConnectionMultiplexer Connection => _connection.Value;

        /// <summary>
        /// The default -1 makes the client pick the database set in the configuration.
        /// </summary>
        public IDatabase Database => Connection.GetDatabase(_dbIndex);

        public ConfigurationOptions GetConfigurationOptions(string host, int port, string user, string password)
        {
            ConfigurationOptions options = ConfigurationOptions.Parse(string.Format("{0}:{1}", host, port));
            // With a password the connection also switches to SSL and admin commands; with an
            // empty one it connects plainly, without authentication.
            if (!string.IsNullOrEmpty(password))
            {
                options.Password = password;
                options.Ssl = true;
                options.AllowAdmin = true;
            }
            return options;
        }

        public T JsonGet<T>(RedisKey key, CommandFlags flags = CommandFlags.None)
        {
            RedisValue value = Database.StringGet(key, flags);
            // A missing key returns default(T): null for reference types, 0 for int.
            if (!value.HasValue)
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(value);
        }

        public bool JsonSet(RedisKey key, object value, TimeSpan? expiry = null, When when = When.Always, CommandFlags flags = CommandFlags.None)
        {
            // Null values are refused before any Redis call, so a cached null can't be written
            // this way.
            if (value == null) return false;

            return Database.StringSet(key, JsonConvert.SerializeObject(value), expiry, when, flags);
        }

        public bool Delete(RedisKey key)
        {
            return Database.KeyDelete(key);
        }
    }
}
