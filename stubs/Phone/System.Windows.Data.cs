// Stand-in of the Windows Phone platform (not a phone): data binding between element properties and
// their data context, with converters and two-way updates.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay, OneTime, TwoWay }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class PropertyPath
    {
        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public class Binding
    {
        public Binding() { }

        public Binding(string path)
        {
            Path = new PropertyPath(path);
        }

        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        /// <summary>
        /// Only path, mode, converter and source are kept. The platform's Binding also offers
        /// ElementName, RelativeSource, ConverterParameter and ConverterCulture, which have no
        /// counterpart here.
        /// </summary>
        public object Source { get; set; }
    }

    /// <summary>
    /// One binding of one element property: it follows the path from the source, listening to
    /// each object's PropertyChanged, and writes back on UpdateSource (or at once for two-way
    /// bindings that do not wait for focus loss).
    /// </summary>
    public class BindingExpression
    {
        private readonly FrameworkElement _target;
        private readonly DependencyProperty _property;
        private object[] _listened = new object[0];
        private bool _updatingTarget;

        internal BindingExpression(FrameworkElement target, DependencyProperty property, Binding binding)
        {
            _target = target;
            _property = property;
            ParentBinding = binding;
        }

        public Binding ParentBinding { get; private set; }

        private object Source()
        {
            var binding = ParentBinding;
            if (binding.Source != null)
                return binding.Source;
            if (_property == FrameworkElement.DataContextProperty)
                return _target.Parent == null ? null : _target.Parent.GetValue(FrameworkElement.DataContextProperty);
            return _target.DataContext;
        }

        private string[] Steps()
        {
            var path = ParentBinding.Path == null ? "" : ParentBinding.Path.Path;
            // The path is only split at dots into CLR property names. An indexer such as Items[0],
            // or an attached property in parentheses such as (Grid.Row), finds no property and the
            // binding reads null, while the platform's binding engine follows both.
            return path == "" || path == "." ? new string[0] : path.Split('.');
        }

        /// <summary>Walks the path; the last object and the property it is read through come back too.</summary>
        private object Resolve(out object owner, out PropertyInfo last)
        {
            owner = null;
            last = null;
            var value = Source();
            var steps = Steps();
            var listened = new object[steps.Length];
            for (var i = 0; i < steps.Length; i++)
            {
                if (value == null)
                    break;
                listened[i] = value;
                owner = value;
                last = value.GetType().GetProperty(steps[i]);
                if (last == null)
                {
                    value = null;
                    break;
                }
                value = last.GetValue(value);
            }
            Listen(listened);
            return value;
        }

        private void Listen(object[] objects)
        {
            foreach (var o in _listened)
            {
                if (o is INotifyPropertyChanged)
                    ((INotifyPropertyChanged)o).PropertyChanged -= Source_PropertyChanged;
                if (o is DependencyObject)
                    ((DependencyObject)o).ValueChanged -= Source_ValueChanged;
            }
            _listened = objects;
            if (ParentBinding.Mode == BindingMode.OneTime)
                return;
            foreach (var o in _listened)
            {
                if (o is INotifyPropertyChanged)
                    ((INotifyPropertyChanged)o).PropertyChanged += Source_PropertyChanged;
                if (o is DependencyObject)
                    ((DependencyObject)o).ValueChanged += Source_ValueChanged;
            }
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Source_ValueChanged(sender, e.PropertyName);
        }

        /// <summary>A property of an object on the path changed: the target reads the path again when it is the one followed.</summary>
        private void Source_ValueChanged(object sender, string propertyName)
        {
            var steps = Steps();
            var index = Array.IndexOf(_listened, sender);
            if (index < 0 || String.IsNullOrEmpty(propertyName) || steps[index] == propertyName)
            {
                if (_target.CheckAccess())
                    UpdateTarget();
                else
                    _target.Dispatcher.BeginInvoke(UpdateTarget);
            }
        }

        /// <summary>Reads the source into the target; a getter or converter that throws leaves the fallback value, as the phone's binding engine does.</summary>
        public void UpdateTarget()
        {
            object owner;
            PropertyInfo last;
            var binding = ParentBinding;
            object value;
            try
            {
                value = Resolve(out owner, out last);
                if (binding.Converter != null)
                    value = binding.Converter.Convert(value, _property.PropertyType, null, CultureInfo.CurrentUICulture);
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                Diagnostics.Debug.WriteLine("Binding " + (binding.Path == null ? "" : binding.Path.Path) + ": " + ex.Message);
                value = null;
            }
            if (value == null)
                value = _property.DefaultValue;
            else if (_property.PropertyType == typeof(string) && !(value is string))
                value = Convert.ToString(value, CultureInfo.CurrentCulture);
            _updatingTarget = true;
            try
            {
                _target.SetValue(_property, XamlBuilder.ConvertValue(value, _property.PropertyType));
            }
            finally
            {
                _updatingTarget = false;
            }
        }

        public void UpdateSource()
        {
            if (ParentBinding.Mode != BindingMode.TwoWay)
                return;
            object owner;
            PropertyInfo last;
            Resolve(out owner, out last);
            if (owner == null || last == null || !last.CanWrite)
                return;
            var value = _target.GetValue(_property);
            var binding = ParentBinding;
            if (binding.Converter != null)
                value = binding.Converter.ConvertBack(value, last.PropertyType, null, CultureInfo.CurrentUICulture);
            last.SetValue(owner, XamlBuilder.ConvertValue(value, last.PropertyType));
        }

        /// <summary>The target property changed: a two-way binding passes it on unless it waits for focus loss.</summary>
        internal void TargetChanged(bool waitsForFocusLoss)
        {
            if (_updatingTarget || ParentBinding.Mode != BindingMode.TwoWay)
                return;
            if (!waitsForFocusLoss)
                UpdateSource();
        }

        internal bool IsUpdatingTarget
        {
            get { return _updatingTarget; }
        }

        internal void Detach()
        {
            Listen(new object[0]);
        }
    }

    public static class BindingOperations
    {
        public static BindingExpression SetBinding(DependencyObject target, DependencyProperty dp, Binding binding)
        {
            return ((FrameworkElement)target).SetBinding(dp, binding);
        }
    }
}
