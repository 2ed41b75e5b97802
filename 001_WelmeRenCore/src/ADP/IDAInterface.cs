/*
 * Interface to register an add-in from a config path, unregister it, and query its state.
 */
namespace WelmeRen.Core.ADP
{
    public interface IDAInterface
    {
        void RegisterAddin(string upiConfigPath);
        void UnregisterAddin();
        bool IsAddinRegistered();
        bool IsDAActive();

    }
}
