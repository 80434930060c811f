// Stand-in of MVVM Light's phone-platform piece (GalaSoft.MvvmLight.Threading), which the MvvmLightLibsStd10 package lacks.
using System;
using System.Windows;
using System.Windows.Threading;

namespace GalaSoft.MvvmLight.Threading
{
    /// <summary>Runs actions on the UI thread.</summary>
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        public static void Initialize()
        {
            if (UIDispatcher == null)
                UIDispatcher = Deployment.Current.Dispatcher;
        }

        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (action == null)
                return;
            if (UIDispatcher == null)
                throw new InvalidOperationException("The DispatcherHelper is not initialized. Call DispatcherHelper.Initialize() in the static App constructor.");
            if (UIDispatcher.CheckAccess())
                action();
            else
                UIDispatcher.BeginInvoke(action);
        }
    }
}
