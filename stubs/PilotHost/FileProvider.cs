// Stand-in for the Pilot-ICE client (a host program): reads the file bodies it keeps in memory.
using System.IO;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    public class FileProvider : IFileProvider
    {
        private readonly PilotClient _client;

        public FileProvider(PilotClient client)
        {
            _client = client;
        }

        /// <summary>
        /// A read-only stream over the file's body.
        /// </summary>
        public Stream OpenRead(IFile file)
        {
            lock (_client.Sync)
            {
                if (!_client.FileBodies.TryGetValue(file.Id, out var body))
                {
                    throw new FileNotFoundException($"File {file.Id} ({file.Name}) is not stored.", file.Name);
                }

                return new MemoryStream(body, false);
            }
        }
    }
}
