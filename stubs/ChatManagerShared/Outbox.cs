// Stand-in for the chat manager's shared library, which can't be had here: the campaign outbox,
// holding the queued campaign items by their data id.
using System.Collections.Concurrent;

namespace ChatManagerShared
{
    public static class Outbox
    {
        private static readonly ConcurrentDictionary<string, (List<IdNama> Contacts, List<string> Bodies, List<ObsalinFile> Files, bool Flag, string DetailId, int ProcessBy)> Queue = new();

        public static void AddMessage(List<IdNama> contacts, List<string> bodies, List<ObsalinFile> files, bool flag, string dataId, string detailId, int processBy)
        {
            Queue[dataId] = (contacts, bodies, files, flag, detailId, processBy);
            Console.WriteLine($"Outbox: queued {dataId} for {string.Join(", ", contacts.Select(x => x.Id))}");
        }

        public static void DeleteMessage(string dataId)
        {
            Console.WriteLine(Queue.TryRemove(dataId, out _) ? $"Outbox: removed {dataId}" : $"Outbox: {dataId} was not queued");
        }
    }
}
