/*
 * A static registry maps service interfaces to factories, and an attached bindable property gives
 * a view its view model by naming convention. The static constructor registers the navigation and
 * permission services as lazily built singletons before any Resolve call can run. Any other type
 * is built through its parameterless constructor on each Resolve. Setting AutoWireViewModel to
 * true on an element runs OnAutoWireViewModelChanged, which maps the view's type name to a view
 * model type and assigns a resolved instance as BindingContext.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

using Lannetra.Core.Services.Navigation;
using Lannetra.Core.Services.Permission;

using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Base
{
    /// <summary>
    /// Attaches view models to views by name and resolves the application services.
    /// </summary>
    public static class ViewModelLocator
    {
        /// <summary>
        /// Registering a type again replaces its earlier factory.
        /// </summary>
        private static readonly Dictionary<Type, Func<object>> _registrations = new Dictionary<Type, Func<object>>();

        public static readonly BindableProperty AutoWireViewModelProperty =
            BindableProperty.CreateAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), default(bool), propertyChanged: OnAutoWireViewModelChanged);

        /// <summary>
        /// This runs before the first member access, so the Resolve calls in the BaseViewModel
        /// constructor already find both services.
        /// </summary>
        static ViewModelLocator()
        {
            RegisterSingleton<INavigationService>(() => new NavigationService());
            RegisterSingleton<IPermissionService>(() => new PermissionService());
        }

        public static bool GetAutoWireViewModel(BindableObject bindable)
        {
            return (bool)bindable.GetValue(AutoWireViewModelProperty);
        }

        public static void SetAutoWireViewModel(BindableObject bindable, bool value)
        {
            bindable.SetValue(AutoWireViewModelProperty, value);
        }

        /// <summary>
        /// Resolves a registered service, or creates an instance of an unregistered concrete type (a view model).
        /// </summary>
        public static T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public static object Resolve(Type type)
        {
            // An unregistered interface, or a type without a public parameterless constructor,
            // makes Activator.CreateInstance throw.
            return _registrations.TryGetValue(type, out Func<object> factory) ? factory() : Activator.CreateInstance(type);
        }

        private static void RegisterSingleton<T>(Func<T> factory) where T : class
        {
            // Lazy's default mode runs the factory once, even under concurrent first calls, and
            // every later call returns the same instance.
            Lazy<T> instance = new Lazy<T>(factory);
            _registrations[typeof(T)] = () => instance.Value;
        }

        /// <summary>
        /// Lannetra.UI.Views.X.YView gets a new Lannetra.Core.ViewModels.X.YViewModel as BindingContext.
        /// </summary>
        private static void OnAutoWireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A false value or a non-Element binding is ignored, and clearing the flag leaves the
            // current BindingContext in place.
            if (!(bindable is Element view) || !(bool)newValue)
                return;

            Type viewModelType = GetViewModelType(view.GetType());
            if (viewModelType == null)
                return;

            view.BindingContext = Resolve(viewModelType);
        }

        internal static Type GetViewModelType(Type viewType)
        {
            string viewName = viewType.FullName
                .Replace(".Views.", ".ViewModels.")
                .Replace("Lannetra.UI.", "Lannetra.Core.");
            // For example, Lannetra.UI.Views.Activity.ShareView becomes
            // Lannetra.Core.ViewModels.Activity.ShareViewModel, qualified with this assembly's
            // name; Type.GetType returns null when no such type exists, and the view then keeps
            // its context.
            string viewModelName = string.Format(CultureInfo.InvariantCulture, "{0}Model, {1}", viewName, typeof(ViewModelLocator).GetTypeInfo().Assembly.FullName);
            return Type.GetType(viewModelName);
        }
    }
}
