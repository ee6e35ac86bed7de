using System.Collections.Generic;

namespace Up2Date
{
    /// <summary>
    /// Ids of the messages already shown to the user, shared by all threads.
    /// </summary>
    public class MessgesCache
    {
        public static MessgesCache Instance = new MessgesCache();

        private HashSet<string> ids = new HashSet<string>();

        public bool exists(string id)
        {
            lock (ids)
            {
                return ids.Contains(id);
            }
        }

        public void add(string id)
        {
            lock (ids)
            {
                ids.Add(id);
            }
        }
    }
}
