/*
 * Computes IDataErrorInfo errors by reflection on the runtime type. Each property marked with
 * DelegateValidation names parameterless methods, and the indexer runs them in turn and returns
 * the first non-empty text. Error calls the indexer for every marked property and gathers the
 * results.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Utils.Wpf.Validation
{
    /// <summary>
    /// An ObservableObject whose IDataErrorInfo errors come from the [DelegateValidation]
    /// methods named on its properties.
    /// </summary>
    public abstract class ValidationObservableObject : ObservableObject, IDataErrorInfo
    {
        public string this[string columnName]
        {
            get
            {
                PropertyInfo property = GetType().GetProperty(columnName);
                // An unknown column name gives no error rather than an exception.
                if (property == null)
                {
                    return null;
                }
                foreach (DelegateValidationAttribute attribute in property.GetCustomAttributes(typeof(DelegateValidationAttribute), true))
                {
                    // The lookup covers public and non-public instance methods with no parameters.
                    // A missing method, or one returning anything but a string, gives null and is
                    // skipped.
                    MethodInfo method = GetType().GetMethod(attribute.MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
                    string error = method?.Invoke(this, null) as string;
                    if (!string.IsNullOrEmpty(error))
                    {
                        return error;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The errors of all properties, one a line.
        /// </summary>
        public string Error
        {
            get
            {
                var errors = GetType().GetProperties().Where(p => p.IsDefined(typeof(DelegateValidationAttribute), true))
                    .Select(p => this[p.Name]).Where(e => !string.IsNullOrEmpty(e)).ToArray();
                // With no errors this returns null rather than an empty string.
                return errors.Length == 0 ? null : string.Join(System.Environment.NewLine, errors);
            }
        }
    }
}
