// Stand-in of the Windows Phone platform (not a phone): the XAML reader. It builds the element tree
// of a XAML text by reflection: elements, attributes with simple conversions, content and property
// elements, x:Name, event handlers on the root, {Binding}, {StaticResource}; styling and unknown
// attached properties are skipped.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception inner) : base(message, inner) { }
    }

    public sealed class XmlLanguage
    {
        private XmlLanguage()
        {
        }

        public static XmlLanguage GetLanguage(string ietfLanguageTag)
        {
            // The tag is dropped and every call returns a new, empty object, while the platform's
            // XmlLanguage keeps the tag and returns it from IetfLanguageTag.
            return new XmlLanguage();
        }
    }

    public static class XamlReader
    {
        /// <summary>Applies the XAML of a component (a page, control or the application) to the component itself.</summary>
        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            var xaml = ReadXaml(component.GetType().Assembly, resourceLocator);
            new XamlBuilder(component).Build(XElement.Parse(xaml));
        }

        /// <summary>The XAML files are embedded in their assembly under their path; "/asm;component/path" names one.</summary>
        internal static string ReadXaml(Assembly assembly, Uri uri)
        {
            var path = uri.OriginalString;
            var marker = ";component/";
            if (path.Contains(marker))
                path = path.Substring(path.IndexOf(marker) + marker.Length);
            path = path.TrimStart('/');
            using (var stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                    throw new XamlParseException("No XAML resource " + path + " in " + assembly.GetName().Name);
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
    }

    /// <summary>Builds objects from XAML elements; one per load, with the root component that handlers are wired to.</summary>
    internal class XamlBuilder
    {
        internal const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Documents", "System.Windows.Media", "System.Windows.Media.Animation",
            "System.Windows.Media.Imaging", "System.Windows.Input", "System.Windows.Data", "System.Windows.Navigation"
        };

        private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();

        private readonly object _component;
        private readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        private readonly List<ResourceDictionary> _resources = new List<ResourceDictionary>();
        private object _root;

        /// <summary>The component handlers are wired to (null for a plain load).</summary>
        internal XamlBuilder(object component)
        {
            _component = component;
        }

        internal XamlBuilder(object component, IEnumerable<ResourceDictionary> resources) : this(component)
        {
            _resources.AddRange(resources);
        }

        /// <summary>The names given in the XAML read.</summary>
        internal Dictionary<string, object> Names
        {
            get { return _names; }
        }

        internal object Build(XElement element)
        {
            var obj = _component ?? Create(element);
            _root = obj;
            Fill(obj, element);
            var fe = obj as FrameworkElement;
            if (fe != null)
                fe.NameScope = _names;
            return obj;
        }

        internal static Type ResolveType(XName name)
        {
            var key = name.ToString();
            lock (TypeCache)
            {
                Type cached;
                if (TypeCache.TryGetValue(key, out cached))
                    return cached;
            }
            Type type = null;
            var ns = name.NamespaceName;
            var candidates = ns == PresentationNs ? PresentationNamespaces.Select(n => n + "." + name.LocalName)
                : ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] + "." + name.LocalName }
                : new string[0];
            foreach (var fullName in candidates)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(fullName);
                    if (type != null)
                        break;
                }
                if (type != null)
                    break;
            }
            lock (TypeCache)
                TypeCache[key] = type;
            return type;
        }

        private object Create(XElement element)
        {
            var type = ResolveType(element.Name);
            if (type == null)
                throw new XamlParseException("Unknown XAML element " + element.Name);
            return Activator.CreateInstance(type);
        }

        private void Fill(object obj, XElement element)
        {
            var scope = obj is Application ? ((Application)obj).Resources : obj is FrameworkElement ? ((FrameworkElement)obj).Resources : null;
            if (scope != null)
                _resources.Add(scope);

            var name = (string)element.Attribute(XName.Get("Name", XamlNs)) ?? (string)element.Attribute("Name");
            if (name != null)
            {
                _names[name] = obj;
                var nameProperty = obj.GetType().GetProperty("Name");
                if (nameProperty != null && nameProperty.CanWrite)
                    nameProperty.SetValue(obj, name);
            }

            // Resources first, so the attributes and children can name them.
            foreach (var child in element.Elements().Where(e => e.Name.LocalName.EndsWith(".Resources")))
                AddResources(scope, child);

            foreach (var attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name.NamespaceName == XamlNs || attribute.Name.LocalName == "Name")
                    continue;
                SetAttribute(obj, attribute);
            }

            var content = new List<object>();
            foreach (var node in element.Nodes())
            {
                var child = node as XElement;
                if (child == null)
                {
                    var text = node as XText;
                    if (text != null && !String.IsNullOrWhiteSpace(text.Value))
                        content.Add(text.Value.Trim());
                }
                else if (!child.Name.LocalName.Contains("."))
                    content.Add(BuildChild(child));
                else if (!child.Name.LocalName.EndsWith(".Resources"))
                    SetPropertyElement(obj, child);
            }
            if (content.Count > 0)
                SetContent(obj, content);

            if (scope != null && !(obj is Application))
                _resources.Remove(scope);
        }

        internal object BuildChild(XElement element)
        {
            var type = ResolveType(element.Name);
            if (type == typeof(DataTemplate))
                return new DataTemplate(element, _component, _resources.ToArray());
            if (type != null && (type.IsValueType || type == typeof(string)) && !element.HasElements)
                return ConvertString(element.Value.Trim(), type);
            var obj = Create(element);
            Fill(obj, element);
            return obj;
        }

        private void AddResources(ResourceDictionary dictionary, XElement propertyElement)
        {
            foreach (var child in propertyElement.Elements())
            {
                var key = (string)child.Attribute(XName.Get("Key", XamlNs)) ?? (string)child.Attribute(XName.Get("Name", XamlNs));
                if (key != null && ResolveType(child.Name) != null)
                    dictionary[key] = BuildChild(child);
            }
        }

        private void SetPropertyElement(object obj, XElement propertyElement)
        {
            var parts = propertyElement.Name.LocalName.Split('.');
            var ownerType = ResolveType(XName.Get(parts[0], propertyElement.Name.NamespaceName));
            var children = propertyElement.Elements().Select(BuildChild).ToList();
            if (ownerType == null || !ownerType.IsAssignableFrom(obj.GetType()))
            {
                // An attached property: set through the owner's SetX, when the owner has one.
                var setter = ownerType == null ? null : ownerType.GetMethod("Set" + parts[1], BindingFlags.Public | BindingFlags.Static);
                if (setter != null && children.Count == 1)
                    setter.Invoke(null, new[] { obj, children[0] });
                return;
            }
            var property = obj.GetType().GetProperty(parts[1]);
            if (property == null)
                throw new XamlParseException(obj.GetType().Name + " has no property " + parts[1]);
            SetCollectionOrValue(obj, property, children);
        }

        private static void SetCollectionOrValue(object obj, PropertyInfo property, List<object> values)
        {
            var list = (property.CanRead ? property.GetValue(obj) : null) as IList;
            if (list != null)
            {
                foreach (var value in values)
                    list.Add(value is string && list is Documents.InlineCollection ? new Documents.Run { Text = (string)value } : value);
            }
            else if (values.Count == 1)
                property.SetValue(obj, ConvertValue(values[0], property.PropertyType));
            else
                throw new XamlParseException(obj.GetType().Name + "." + property.Name + " takes one value");
        }

        private void SetContent(object obj, List<object> content)
        {
            var attribute = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
            if (attribute == null)
                throw new XamlParseException(obj.GetType().Name + " takes no content");
            var property = obj.GetType().GetProperty(attribute.Name);
            SetCollectionOrValue(obj, property, content);
        }

        private void SetAttribute(object obj, XAttribute attribute)
        {
            var type = obj.GetType();
            var local = attribute.Name.LocalName;
            var value = attribute.Value;
            if (local.Contains("."))
            {
                // Attached property: Owner.Property, set through Owner.SetProperty when it exists.
                var parts = local.Split('.');
                var ns = attribute.Name.NamespaceName == "" ? PresentationNs : attribute.Name.NamespaceName;
                var ownerType = ResolveType(XName.Get(parts[0], ns));
                var setter = ownerType == null ? null : ownerType.GetMethod("Set" + parts[1], BindingFlags.Public | BindingFlags.Static);
                if (setter != null)
                {
                    var valueType = setter.GetParameters()[1].ParameterType;
                    var target = ConvertValue(obj, setter.GetParameters()[0].ParameterType);
                    setter.Invoke(null, new[] { target, MarkupValue(obj, null, value, valueType) });
                }
                return;
            }

            var ev = type.GetEvent(local);
            if (ev != null)
            {
                WireEvent(obj, ev, value);
                return;
            }

            var property = type.GetProperty(local);
            if (property == null)
            {
                // An attribute that names neither an event nor a property is dropped, unless its
                // value names a method of the component. The platform's reader throws a
                // XamlParseException for an unknown attribute.
                if (_component != null && _component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
                    throw new XamlParseException(type.Name + " has no event " + local);
                return;
            }

            if (value.StartsWith("{Binding") && obj is FrameworkElement)
            {
                var dp = DependencyProperty.Find(type, local);
                if (dp == null)
                    throw new XamlParseException(type.Name + "." + local + " is not a dependency property");
                ((FrameworkElement)obj).SetBinding(dp, ParseBinding(value));
                return;
            }
            var converted = MarkupValue(obj, property, value, property.PropertyType);
            if (converted == Skip)
                return;
            if (property.CanWrite)
                property.SetValue(obj, converted);
        }

        private static readonly object Skip = new object();

        private object MarkupValue(object obj, PropertyInfo property, string value, Type targetType)
        {
            if (value.StartsWith("{StaticResource "))
            {
                var found = FindResource(value.Substring(16, value.Length - 17).Trim());
                var converted = ConvertValue(found, targetType);
                // A key found in no dictionary and matched by no theme rule, like a value of the
                // wrong type, leaves the property unset here. The platform's reader throws a
                // XamlParseException for a resource it cannot find.
                return converted != null && targetType.IsInstanceOfType(converted) ? converted : Skip;
            }
            if (value == "{x:Null}")
                return null;
            // Other markup extensions, such as {TemplateBinding}, leave the property unset here,
            // while the platform's reader evaluates them.
            if (value.StartsWith("{") && !value.StartsWith("{}"))
                return Skip;
            // A value starting with the {} escape reaches the conversion with the {} still in
            // front, whereas the platform's reader strips the escape first.
            return ConvertString(value, targetType);
        }

        private object FindResource(string key)
        {
            for (var i = _resources.Count - 1; i >= 0; i--)
            {
                object found;
                if (_resources[i].TryGetValue(key, out found))
                    return found;
            }
            if (Application.Current != null && Application.Current.Resources.ContainsKey(key))
                return Application.Current.Resources[key];
            return ThemeResources.Get(key);
        }

        private void WireEvent(object obj, EventInfo ev, string methodName)
        {
            var target = _component ?? _root;
            var method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
                throw new XamlParseException(target.GetType().Name + " has no handler " + methodName);
            ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, target, method));
        }

        /// <summary>{Binding Path, Mode=TwoWay, Converter={StaticResource X}}</summary>
        internal Binding ParseBinding(string text)
        {
            var inner = text.Substring(8, text.Length - 9).Trim();
            var binding = new Binding();
            foreach (var part in SplitTopLevel(inner))
            {
                var eq = part.IndexOf('=');
                if (eq < 0)
                {
                    binding.Path = new PropertyPath(part.Trim());
                    continue;
                }
                var key = part.Substring(0, eq).Trim();
                var val = part.Substring(eq + 1).Trim();
                // Keys other than Path, Mode and Converter, such as ElementName, RelativeSource or
                // ConverterParameter, are ignored here, while the platform's reader applies them.
                switch (key)
                {
                    case "Path": binding.Path = new PropertyPath(val); break;
                    case "Mode": binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), val); break;
                    case "Converter": binding.Converter = FindResource(val.Substring(16, val.Length - 17).Trim()) as IValueConverter; break;
                }
            }
            return binding;
        }

        private static IEnumerable<string> SplitTopLevel(string text)
        {
            var depth = 0;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '{') depth++;
                else if (text[i] == '}') depth--;
                else if (text[i] == ',' && depth == 0)
                {
                    yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }
            if (start < text.Length)
                yield return text.Substring(start);
        }

        internal static object ConvertValue(object value, Type targetType)
        {
            if (value == null || targetType.IsInstanceOfType(value))
                return value;
            var text = value as string;
            if (text != null)
                return ConvertString(text, targetType);
            if (targetType == typeof(string))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (value is Color && typeof(Brush).IsAssignableFrom(underlying))
                return new SolidColorBrush((Color)value);
            if (value is Uri && typeof(ImageSource).IsAssignableFrom(underlying))
                return new BitmapImage((Uri)value);
            if (underlying.IsEnum)
                return Enum.ToObject(underlying, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
                return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            return value;
        }

        internal static object ConvertString(string value, Type targetType)
        {
            var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            var invariant = CultureInfo.InvariantCulture;
            if (type == typeof(string) || type == typeof(object))
                return value;
            if (type.IsEnum)
                return Enum.Parse(type, value.Trim(), true);
            if (type == typeof(double))
                return value == "Auto" ? double.NaN : double.Parse(value, invariant);
            if (type == typeof(int) || type == typeof(long) || type == typeof(float) || type == typeof(bool) || type == typeof(byte))
                return Convert.ChangeType(value, type, invariant);
            if (type == typeof(Uri))
                return new Uri(value, UriKind.RelativeOrAbsolute);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(value, invariant);
            var numbers = value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Func<int, double> n = i => double.Parse(numbers[i], invariant);
            if (type == typeof(Thickness))
                return numbers.Length == 1 ? new Thickness(n(0)) : numbers.Length == 2 ? new Thickness(n(0), n(1), n(0), n(1)) : new Thickness(n(0), n(1), n(2), n(3));
            if (type == typeof(Point))
                return new Point(n(0), n(1));
            if (type == typeof(Color))
                return ParseColor(value);
            if (typeof(Brush).IsAssignableFrom(type))
                return new SolidColorBrush(ParseColor(value));
            if (type == typeof(FontFamily))
                return new FontFamily(value);
            if (typeof(ImageSource).IsAssignableFrom(type))
                return new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute));
            var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null)
                return parse.Invoke(null, new object[] { value });
            var fromString = type.GetConstructor(new[] { typeof(string) });
            if (fromString != null)
                return fromString.Invoke(new object[] { value });
            return value;
        }

        internal static Color ParseColor(string value)
        {
            if (value.StartsWith("#"))
            {
                var hex = value.Substring(1);
                if (hex.Length == 6)
                    hex = "FF" + hex;
                var argb = uint.Parse(hex, NumberStyles.HexNumber);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            var named = System.Drawing.Color.FromName(value);
            if (!named.IsKnownColor)
                throw new XamlParseException("Unknown colour " + value);
            return Color.FromArgb(named.A, named.R, named.G, named.B);
        }
    }

    /// <summary>The phone theme's resources that pages name; a few, read as plain values.</summary>
    internal static class ThemeResources
    {
        internal static object Get(string key)
        {
            // Brushes and colours follow the dark theme only: black for background and chrome
            // keys, white for every other key. That includes the accent, which the phone takes
            // from the user's setting.
            if (key.EndsWith("Brush"))
                return new SolidColorBrush(key.Contains("Background") || key.Contains("Chrome") ? Colors.Black : Colors.White);
            if (key.EndsWith("Color"))
                return key.Contains("Background") ? Colors.Black : Colors.White;
            // Every PhoneFontSize key gives 22.667, the phone's medium size, while the phone theme
            // has its own size for each key, for example 20 for PhoneFontSizeNormal and 32 for
            // PhoneFontSizeLarge.
            if (key.StartsWith("PhoneFontSize"))
                return 22.667;
            return null;
        }
    }
}
