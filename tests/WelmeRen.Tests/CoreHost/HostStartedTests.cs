using System;
using CadHost;
using ConsumerHelpers.Identity;
using WelmeRen.Core.Data.Interfaces;
using WelmeRen.Core.Main;
using WelmeRen.FactoryHost;

namespace WelmeRen.Tests.CoreHost
{
    /// <summary>
    /// Tests that run after the host's part of the start (Program.Start, as StartUpTests does it);
    /// the core's statics it sets are restored afterwards.
    /// </summary>
    public abstract class HostStartedTests : IDisposable
    {
        private readonly IUserIdentity _identity = FactoryCore.UserIdentity;
        private readonly IStringValueConverter _converter = Host.StringValueConverter;

        protected HostStartedTests()
        {
            Program.Start(new SignedInIdentity("host-user", "Host User", "key", "secret", "token", "token-secret", TimeSpan.FromHours(1)));
        }

        public virtual void Dispose()
        {
            FactoryCore.UserIdentity = _identity;
            Host.StringValueConverter = _converter;
        }
    }
}
