// Stand-in of the Windows Phone platform (not a phone): dependency properties, kept in a plain table.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback) { }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public sealed class DependencyProperty
    {
        private static readonly Dictionary<Tuple<Type, string>, DependencyProperty> _registered = new Dictionary<Tuple<Type, string>, DependencyProperty>();

        private DependencyProperty(string name, Type propertyType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            Metadata = metadata ?? new PropertyMetadata(null);
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            var dp = new DependencyProperty(name, propertyType, typeMetadata);
            lock (_registered)
                _registered[Tuple.Create(ownerType, name)] = dp;
            return dp;
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }

        internal object DefaultValue
        {
            get
            {
                if (Metadata.DefaultValue != null || !PropertyType.IsValueType)
                    return Metadata.DefaultValue;
                return Activator.CreateInstance(PropertyType);
            }
        }

        /// <summary>Finds a property registered by the type or one of its bases (the XAML reader looks up by name).</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (_registered)
                {
                    DependencyProperty dp;
                    if (_registered.TryGetValue(Tuple.Create(t, name), out dp))
                        return dp;
                }
            }
            return null;
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Main; }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (_values.TryGetValue(dp, out value))
                return value;
            return GetInheritedOrDefault(dp);
        }

        internal bool HasLocalValue(DependencyProperty dp)
        {
            return _values.ContainsKey(dp);
        }

        /// <summary>What a property without a local value reads; elements override it to inherit from their parent.</summary>
        internal virtual object GetInheritedOrDefault(DependencyProperty dp)
        {
            return dp.DefaultValue;
        }

        /// <summary>
        /// Any thread can set a value here, and so can any value whatever the property's type. The
        /// platform's SetValue throws when called off the object's UI thread or with a value the
        /// property's type does not accept.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            var old = GetValue(dp);
            _values[dp] = value;
            OnValueChanged(dp, old, value);
        }

        internal void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (Equals(oldValue, newValue))
                return;
            var args = new DependencyPropertyChangedEventArgs(dp, oldValue, newValue);
            if (dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, args);
            OnPropertyChanged(args);
            if (ValueChanged != null)
                ValueChanged(this, dp.Name);
        }

        /// <summary>Any property changed (bindings that read this object listen to it).</summary>
        internal event Action<object, string> ValueChanged;

        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
