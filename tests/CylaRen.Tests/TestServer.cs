// The server is referenced under the alias "backend": it compiles the app's FileCryptor too, and
// the alias keeps that copy apart from the app's.
extern alias backend;

using System;
using backend::CylaRen.Server;
using CylaRen.Services;

namespace CylaRen.Tests
{
    /// <summary>
    /// xunit fixture (IClassFixture&lt;TestServer&gt;): the backend stand-in (stubs/Server) started in
    /// this process on a free loopback port, with RestApi pointed at it. Each test class that uses
    /// it gets a fresh server. (TestEnvironment has already moved the app's data folder.)
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        public TestServer()
        {
            Server = BackendServer.StartAsync().GetAwaiter().GetResult();
            RestApi.BaseUrl = Server.BaseUrl;
        }

        public BackendServer Server { get; }

        /// <summary>
        /// The server's state: Outbox and LastCodeSentTo (mail), tracking records.
        /// </summary>
        public Backend Backend
        {
            get { return Server.Backend; }
        }

        /// <summary>
        /// The served catalogue: set Version and AddAsset to make the app sync new rows.
        /// </summary>
        public Catalog Catalog
        {
            get { return Server.Backend.Catalog; }
        }

        public void Dispose()
        {
            RestApi.BaseUrl = RestApi.DefaultBaseUrl;
            Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
