/*
 * Runs delegates against the WPF application dispatcher. SafeInvoke and SafeInvokeAsync marshal to
 * the dispatcher only when called from another thread, and InvokeOnUI marshals whenever an
 * application dispatcher exists. ForceUIUpdate pumps the current dispatcher until pending
 * render-priority work is done. When there is no Application.Current or dispatcher, the first
 * three methods call the action without marshalling.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;

namespace navonline.wpf.Classes
{
    [ExcludeFromCodeCoverage]
    public static class DispatcherHelper
    {

        [ExcludeFromCodeCoverage]
        public static void SafeInvoke(Action action)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null && !Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }

        [ExcludeFromCodeCoverage]
        public static void SafeInvokeAsync(Action action)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null && !Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(action);
            }
            else
            {
                // In this branch the action still runs asynchronously, through the delegate's own
                // BeginInvoke with an empty callback, so the caller does not wait in either
                // branch.
                action.BeginInvoke(ar => {}, null);
            }
        }

        
        [ExcludeFromCodeCoverage]
        public static void InvokeOnUI(Action action)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }

        public static void InvalidateRequerySuggested()
        {
            InvokeOnUI(CommandManager.InvalidateRequerySuggested);
        }


        [ExcludeFromCodeCoverage]
        public static void ForceUIUpdate()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(
                DispatcherPriority.Render,
                new DispatcherOperationCallback((p) => {
                    frame.Continue = false;
                    return null;
                }),
                null);
            // PushFrame blocks in a nested message loop until the Render-priority callback clears
            // Continue, so queued work at Render priority or higher is processed before this
            // method returns.
            Dispatcher.PushFrame(frame);
        }
    }
}
