/*
 * Holds the type name and message of an exception for the Error popup: Show fills both and makes
 * the popup visible, and Close hides it again while leaving the texts in place.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.ViewModels
{
    /// <summary>The Error popup: the exception of a failed run.</summary>
    public class ErrorViewModel : ViewModelBase
    {
        private string exceptionName;
        private string message;
        private bool isVisible;

        public ErrorViewModel()
        {
            Close = new Command(() => IsVisible = false);
        }

        public string ExceptionName { get => exceptionName; private set => Set(ref exceptionName, value); }

        public string Message { get => message; private set => Set(ref message, value); }

        public bool IsVisible { get => isVisible; private set => Set(ref isVisible, value); }

        /// <summary>Hides the Error popup.</summary>
        public ICommand Close { get; }

        public void Show(Exception exception)
        {
            // GetType().Name drops the namespace, so an IOException shows as "IOException". A null
            // exception throws here.
            ExceptionName = exception.GetType().Name;
            Message = exception.Message;
            IsVisible = true;
        }
    }
}
