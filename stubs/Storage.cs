// Stand-in for Windows.Storage's local application settings: containers of name/value pairs, kept in memory
// for the life of the process.
using System.Collections.Generic;

namespace Windows.Storage
{
    public enum ApplicationDataCreateDisposition
    {
        Always,
    }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();
    }

    public sealed class ApplicationDataContainer
    {
        private readonly Dictionary<string, ApplicationDataContainer> _containers = new Dictionary<string, ApplicationDataContainer>();

        public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();

        // Always opens the container of that name, creating it when there is none.
        public ApplicationDataContainer CreateContainer(string name, ApplicationDataCreateDisposition disposition)
        {
            lock (_containers)
            {
                if (!_containers.TryGetValue(name, out var container))
                {
                    _containers[name] = container = new ApplicationDataContainer();
                }
                return container;
            }
        }
    }
}
