using Autodesk.Connectivity.Extensibility.Framework;

// Read by the explorer host to identify the extension and the SDK version it was built for.
[assembly: ExtensionId("3f6c2b1e-8d4a-4f7e-9c5b-2a1d7e6f0b93")]
[assembly: ApiVersion("1.0")]
