using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Ioc;

using CommonServiceLocator;

namespace syterex.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // Makes ServiceLocator.Current resolve from the same SimpleIoc container that the
            // registrations below go into.
            ServiceLocator.SetLocatorProvider(() => new SimpleIocLocator());

            SimpleIoc.Default.Register<MainViewModel>();
        }

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                // SimpleIoc hands back one cached instance per type, so every binding to Main
                // shares the same view model.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        /// <summary>
        /// Cleans up all the resources.
        /// </summary>
        public static void Cleanup()
        {
            ServiceLocator.SetLocatorProvider(null);
        }
    }

    /// <summary>
    /// The MVVM Light build for .NET Standard no longer makes SimpleIoc a CommonServiceLocator
    /// locator; this one hands the lookups to SimpleIoc.Default.
    /// </summary>
    internal class SimpleIocLocator : ServiceLocatorImplBase
    {
        protected override object DoGetInstance(Type serviceType, string key)
        {
            return SimpleIoc.Default.GetInstance(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return SimpleIoc.Default.GetAllInstances(serviceType);
        }
    }
}
