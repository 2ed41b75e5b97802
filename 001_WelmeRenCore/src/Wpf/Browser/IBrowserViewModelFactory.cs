/*
 * Factory that produces a BrowserViewModel from a typed context and a string id.
 */
using WelmeRen.Core.Browser;

namespace WelmeRen.Core.Wpf.Browser
{
    public interface IBrowserViewModelFactory<TContext>
    {
        BrowserViewModel Create(TContext context, string id);
    }
}
