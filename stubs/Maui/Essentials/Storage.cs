// Stand-in for Essentials' SecureStorage (Microsoft.Maui.Storage).
// The phone keeps each value for the install, encrypted with a key of its Android Keystore; here each is kept in a file of
// the device's folder (LocalApplicationData/SecureStorage), as it is.
namespace Microsoft.Maui.Storage;

public interface ISecureStorage
{
    Task<string> GetAsync(string key);
    Task SetAsync(string key, string value);
}

public static class SecureStorage
{
    public static ISecureStorage Default { get; } = new SecureStorageImplementation();

    sealed class SecureStorageImplementation : ISecureStorage
    {
        static string FileOf(string key) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SecureStorage", key);

        public Task<string> GetAsync(string key) => Task.FromResult(File.Exists(FileOf(key)) ? File.ReadAllText(FileOf(key)) : null);

        public Task SetAsync(string key, string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileOf(key)));
            File.WriteAllText(FileOf(key), value);
            return Task.CompletedTask;
        }
    }
}
