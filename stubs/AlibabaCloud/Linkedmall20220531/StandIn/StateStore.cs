// Stand-in for the LinkedMall OpenAPI SDK: keeps a stand-in mall's state in a JSON file under the temp folder, one file per endpoint, under a process lock and a file lock.
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace AlibabaCloud.SDK.Linkedmall20220531.StandIn
{
    /// <summary>
    /// The state of the mall named by an endpoint lives in
    /// Path.Combine(Path.GetTempPath(), "linkedmall-standin", endpoint with every char outside [A-Za-z0-9.-] as '_' + ".json").
    /// Each call loads it, changes it and saves it while holding a process-wide lock and the file itself opened
    /// with FileShare.None (so runs in other processes wait).
    /// </summary>
    internal sealed class StateStore
    {
        private const int OpenAttempts = 200;
        private static readonly TimeSpan OpenRetryDelay = TimeSpan.FromMilliseconds(25);
        private static readonly object ProcessGate = new();
        private static readonly UTF8Encoding Utf8 = new(false);

        public StateStore(string endpoint)
        {
            var name = Regex.Replace(endpoint.Trim(), "[^A-Za-z0-9.-]", "_");
            FilePath = Path.Combine(Path.GetTempPath(), "linkedmall-standin", name + ".json");
        }

        public string FilePath { get; }

        /// <summary>
        /// Runs <paramref name="work"/> on the loaded state; saves the state afterwards when <paramref name="writes"/>
        /// and the outcome is a success (a refused call changes nothing).
        /// </summary>
        public Outcome<T> Transact<T>(bool writes, Func<MallState, Outcome<T>> work)
        {
            lock (ProcessGate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                using var stream = OpenExclusive();
                var state = Load(stream);
                var outcome = work(state);
                if (writes && outcome.Success)
                {
                    Save(stream, state);
                }

                return outcome;
            }
        }

        private FileStream OpenExclusive()
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (attempt < OpenAttempts)
                {
                    // Another process holds the file; the last attempt lets the IOException through.
                    Thread.Sleep(OpenRetryDelay);
                }
            }
        }

        private MallState Load(FileStream stream)
        {
            stream.Position = 0;
            using var reader = new StreamReader(stream, Utf8, false, 4096, leaveOpen: true);
            var text = reader.ReadToEnd();
            if (string.IsNullOrWhiteSpace(text))
            {
                return new MallState();
            }

            try
            {
                return JsonConvert.DeserializeObject<MallState>(text) ?? new MallState();
            }
            catch (JsonException ex)
            {
                throw new InvalidDataException(
                    $"The mall stand-in's state file {FilePath} is not valid; delete it to start the mall empty.", ex);
            }
        }

        private static void Save(FileStream stream, MallState state)
        {
            var bytes = Utf8.GetBytes(JsonConvert.SerializeObject(state, Formatting.Indented));
            stream.Position = 0;
            stream.SetLength(0);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush(true);
        }
    }
}
