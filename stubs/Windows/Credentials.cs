// Stand-in for Windows.Security.Credentials (the credential locker, kept as a JSON file in the app's
// local folder so credentials last between runs) and Windows.ApplicationModel.Package.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Windows.Storage;

namespace Windows.Security.Credentials
{
    public sealed class PasswordCredential
    {
        public PasswordCredential(string resource, string userName, string password)
        {
            Resource = resource;
            UserName = userName;
            Password = password;
        }

        public string Resource { get; }
        public string UserName { get; }
        public string Password { get; private set; }

        /// <summary>
        /// Credentials the vault finds come without their password until this reads it.
        /// </summary>
        public void RetrievePassword()
        {
            Password = PasswordVault.Read().Single(stored => PasswordVault.Same(stored, this)).Password;
        }
    }

    public sealed class PasswordVault
    {
        /// <summary>
        /// A second credential with the same resource and user name replaces the first.
        /// </summary>
        public void Add(PasswordCredential credential)
        {
            var all = Read();
            all.RemoveAll(stored => Same(stored, credential));
            all.Add(credential);
            Write(all);
        }

        /// <summary>
        /// Empty when the resource has no credential.
        /// </summary>
        public IReadOnlyList<PasswordCredential> FindAllByResource(string resource)
        {
            return Read().Where(stored => stored.Resource == resource).Select(stored => new PasswordCredential(stored.Resource, stored.UserName, null)).ToList();
        }

        public void Remove(PasswordCredential credential)
        {
            var all = Read();
            all.RemoveAll(stored => Same(stored, credential));
            Write(all);
        }

        internal static bool Same(PasswordCredential a, PasswordCredential b) => a.Resource == b.Resource && a.UserName == b.UserName;

        private static string StorePath => Path.Combine(ApplicationData.Current.LocalFolder.Path, "PasswordVault.json");

        internal static List<PasswordCredential> Read()
        {
            return File.Exists(StorePath) ? JsonConvert.DeserializeObject<List<PasswordCredential>>(File.ReadAllText(StorePath)) : new List<PasswordCredential>();
        }

        private static void Write(List<PasswordCredential> all) => File.WriteAllText(StorePath, JsonConvert.SerializeObject(all));
    }
}

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        public static Package Current { get; } = new Package();
        public PackageId Id { get; } = new PackageId();
    }

    public sealed class PackageId
    {
        public string Name => "EVDERIA";
    }
}
