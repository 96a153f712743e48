// Stand-in for the Microsoft XNA Framework 3.1 (Content and Storage): assets are found as
// <title folder>/<root directory>/<asset name>.* and read by their type's content constructor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ContentManager : IDisposable
    {
        Dictionary<string, object> loadedAssets = new Dictionary<string, object>();
        List<IDisposable> disposableAssets = new List<IDisposable>();

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "") { }

        /// <summary>
        /// Neither argument is checked for null here, unlike XNA, which throws
        /// ArgumentNullException.
        /// </summary>
        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        public virtual T Load<T>(string assetName)
        {
            object asset;
            if (!loadedAssets.TryGetValue(assetName, out asset))
                loadedAssets[assetName] = asset = ReadAsset<T>(assetName, disposableAssets.Add);
            return (T)asset;
        }

        protected T ReadAsset<T>(string assetName, Action<IDisposable> recordDisposableObject)
        {
            string name = Path.Combine(StorageContainer.TitleLocation, RootDirectory, assetName.Replace('\\', '/'));
            string folder = Path.GetDirectoryName(name);
            // Any extension matches, not only .xnb, and the first file returned is used; when none
            // matches, files[0] throws and the catch below turns that into a ContentLoadException.
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(name) + ".*") : new string[0];
            try
            {
                object asset = Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new object[] { files[0] }, null);
                if (asset is IDisposable)
                    recordDisposableObject((IDisposable)asset);
                return (T)asset;
            }
            catch (Exception e)
            {
                throw new ContentLoadException("Cannot load asset " + assetName + " as " + typeof(T).Name, e);
            }
        }

        public virtual void Unload()
        {
            foreach (IDisposable asset in disposableAssets)
                asset.Dispose();
            disposableAssets.Clear();
            loadedAssets.Clear();
        }

        public void Dispose() { Unload(); }
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    public static class StorageContainer
    {
        // The running program's folder.
        public static string TitleLocation { get { return AppContext.BaseDirectory; } }
    }
}
