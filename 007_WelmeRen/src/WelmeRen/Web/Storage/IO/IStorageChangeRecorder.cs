/*
 * Callbacks through which a writer reports a named storage change: begin, then end or abort. Each
 * call carries identity parameters that pick out the change and parameters that describe it;
 * IsChangeEnd asks whether the change with those identity parameters has ended.
 */
using System.Collections.Generic;
using WelmeRen.Web.Storage.Log;

namespace WelmeRen.Web.Storage.IO
{
    public interface IStorageChangeRecorder
    {
        void OnChangeBegin(string changeName, IEnumerable<KeyValuePair<string, string>> identityParams, IEnumerable<KeyValuePair<string, string>> changeParams);
        void OnChangeEnd(string changeName, IEnumerable<KeyValuePair<string, string>> identityParams, IEnumerable<KeyValuePair<string, string>> changeParams);
        void OnChangeAbort(string changeName, IEnumerable<KeyValuePair<string, string>> identityParams, IEnumerable<KeyValuePair<string, string>> changeParams);
        bool IsChangeEnd(string changeName, IEnumerable<KeyValuePair<string, string>> identityParams);
    }


}
