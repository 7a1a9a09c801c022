// Stands in for the game's servers: the accept loop the server stand-ins share.
using System;
using System.Threading.Tasks;

namespace Servers
{
    static class Connections
    {
        /// <summary>
        /// Accepts connections until the listener is closed, handing each on to its own task.
        /// </summary>
        internal static async Task AcceptAll<T>(Func<Task<T>> accept, Func<T, Task> handle)
        {
            while (true)
            {
                T connection;
                try
                {
                    connection = await accept().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => handle(connection));
            }
        }
    }
}
