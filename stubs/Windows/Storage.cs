// Stand-in for Windows' app data: settings in memory, and a local folder beside the program.
namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new();

        /// <summary>
        /// Nothing here outlives the process, whereas Windows keeps local settings across app runs.
        /// </summary>
        public ApplicationDataContainer LocalSettings { get; } = new();
        public StorageFolder LocalFolder { get; } = new(Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "LocalState")).FullName);
    }

    public sealed class StorageFolder(string path)
    {
        public string Path { get; } = path;
    }

    public sealed class ApplicationDataContainer
    {
        public ApplicationDataContainerSettings Values { get; } = new();
        public Dictionary<string, ApplicationDataContainer> Containers { get; } = new();

        public ApplicationDataContainer CreateContainer(string name)
        {
            Containers.TryAdd(name, new ApplicationDataContainer());
            return Containers[name];
        }

        public void DeleteContainer(string name) => Containers.Remove(name);
    }

    // a missing key reads as null, as on Windows
    public sealed class ApplicationDataContainerSettings : Dictionary<string, object>
    {
        public new object this[string key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }
}
