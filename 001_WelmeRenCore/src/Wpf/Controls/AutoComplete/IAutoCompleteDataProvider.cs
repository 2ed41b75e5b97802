/*
 * Supplies the candidate strings that match a typed text pattern for autocomplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WelmeRen.Core.Wpf.Controls.AutoComplete
{
    public interface IAutoCompleteDataProvider
    {
        IEnumerable<String> GetItems(string textPattern);
    }
}
