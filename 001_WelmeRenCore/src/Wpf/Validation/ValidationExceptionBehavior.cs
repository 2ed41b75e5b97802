/*
 * Counts the validation errors raised with an exception on the attached element and its children,
 * and after each change passes the running count to the element's data context if it implements
 * IValidationExceptionHandler.
 */
namespace WelmeRen.Core.Wpf.Validation
{
    using WelmeRen.Utils.Wpf.Validation;
    using WelmeRen.Core.Wpf;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    public class ValidationExceptionBehavior : Behavior<FrameworkElement>
   {
      int validationExceptionCount;

      protected override void OnAttached()
      {
         AssociatedObject.AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(OnValidationError));
      }

      void OnValidationError(object sender, ValidationErrorEventArgs e)
      {
         // Errors without an exception are ignored, so they never change the count.
         if(e.Error.Exception == null)
         {
            return;
         }
         
         if (e.Action == ValidationErrorEventAction.Added)
         {
             validationExceptionCount++;
         }
         else
         {
             validationExceptionCount--;
         }

         // The count is still kept when the data context is not a handler.
         if(AssociatedObject.DataContext is IValidationExceptionHandler validationExceptionHandler)
         {
            validationExceptionHandler.ValidationExceptionsChanged(validationExceptionCount);
         }
      }
   }
}
