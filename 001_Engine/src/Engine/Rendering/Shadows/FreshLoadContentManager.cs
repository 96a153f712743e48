using System;
using Microsoft.Xna.Framework.Content;

namespace TheEngine {
    // Loads assets with ReadAsset instead of ContentManager.Load, which gets around the cache storing the object forever.
    internal class FreshLoadContentManager : ContentManager {
        public FreshLoadContentManager(IServiceProvider serviceProvider, string rootDirectory) : base(serviceProvider, rootDirectory) { }

        public override T Load<T>(string assetName) {
            // Each call reads the asset anew. Its disposables go to the empty callback, so Unload
            // never disposes them and the caller must.
            return ReadAsset<T>(assetName, IgnoreDisposableAsset);
        }

        private void IgnoreDisposableAsset(IDisposable disposable) {
        }
    }
}
