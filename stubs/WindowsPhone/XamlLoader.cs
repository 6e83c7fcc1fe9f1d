/*
 * Stand-in for the phone runtime: the XAML loader behind Application.LoadComponent. A view is a
 * resource of its assembly named by its path: "/Ads;component/Pages/Soft.xaml", or "/MainPage.xaml"
 * in the application's own assembly. What the loader can't place is an error naming file and line.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Reads a view's XAML from the manifest resources of an assembly. The assembly is the one
    /// named before ";component/", or the application's own. It builds the object tree by
    /// reflection: Create makes each element's type, Fill sets its attributes and places its child
    /// elements, and Set wires events to the root view's methods. x:Name entries are kept in names
    /// for FindName, and templates keep their XAML and this loader for Copy.
    /// </summary>
    internal class XamlLoader
    {
        static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] Ignored = { "http://schemas.microsoft.com/expression/blend/2008", "http://schemas.openxmlformats.org/markup-compatibility/2006" };
        static readonly string[] ContentProperties = { "Children", "Items", "Buttons", "Content" };

        readonly object root;
        readonly string file;
        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        XamlLoader(object root, string file)
        {
            this.root = root;
            this.file = file;
        }

        public static void Load(object component, Uri uri)
        {
            var loader = new XamlLoader(component, uri.OriginalString);
            loader.Fill(component, Read(uri));
            if (component is FrameworkElement element) element.names = loader.names;
        }

        /// <summary>
        /// The x:Class of the view at uri, or null when there is no such view.
        /// </summary>
        public static Type ClassOf(Uri uri)
        {
            XElement view = Read(uri);
            return view == null ? null : Assemblies().Select(a => a.GetType((string)view.Attribute(X + "Class"))).FirstOrDefault(t => t != null);
        }

        static XElement Read(Uri uri)
        {
            string path = uri.OriginalString.TrimStart('/');
            Assembly assembly = Application.Current.GetType().Assembly;
            int component = path.IndexOf(";component/");
            if (component >= 0)
            {
                assembly = Assemblies().FirstOrDefault(a => a.GetName().Name == path.Substring(0, component));
                path = path.Substring(component + ";component/".Length);
            }
            Stream stream = assembly == null ? null : assembly.GetManifestResourceStream(path);
            return stream == null ? null : XElement.Load(stream, LoadOptions.SetLineInfo);
        }

        static IEnumerable<Assembly> Assemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// A fresh copy of a template's XAML: its names are its own, its events reach the same view.
        /// </summary>
        public object Copy(XElement xaml) => new XamlLoader(root, file).Create(xaml);

        /// <summary>
        /// Errors are XmlException with file and line, where Silverlight raises XamlParseException.
        /// </summary>
        Exception Error(XObject where, string what) => new XmlException(file + "(" + ((IXmlLineInfo)where).LineNumber + "): " + what);

        Type TypeOf(XName name, XObject where)
        {
            string ns = name.NamespaceName;
            Type type = null;
            if (name.Namespace == Presentation)
            {
                type = typeof(XamlLoader).Assembly.GetTypes().FirstOrDefault(t => t.Name == name.LocalName && t.IsPublic && t.Namespace.StartsWith("System.Windows"));
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                string clr = ns.Substring("clr-namespace:".Length).Split(';')[0] + "." + name.LocalName;
                type = Assemblies().Select(a => a.GetType(clr)).FirstOrDefault(t => t != null);
            }
            if (type == null) throw Error(where, "no type " + name);
            return type;
        }

        object Create(XElement element)
        {
            object obj = Activator.CreateInstance(TypeOf(element.Name, element));
            Fill(obj, element);
            return obj;
        }

        void Fill(object obj, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || Ignored.Contains(attribute.Name.NamespaceName)) continue;
                if (attribute.Name == X + "Name")
                {
                    names[attribute.Value] = obj;
                    ((FrameworkElement)obj).Name = attribute.Value;
                }
                else if (attribute.Name.Namespace != X)
                {
                    Set(obj, attribute);
                }
            }
            if (obj is FrameworkTemplate template)
            {
                template.xaml = element.Elements().Single();
                template.loader = this;
                return;
            }
            foreach (XElement child in element.Elements())
            {
                string[] member = child.Name.LocalName.Split('.');
                if (member.Length == 2)
                {
                    Place(obj, member[1], child.Name.Namespace + member[0], child.Elements());
                }
                else
                {
                    Place(obj, ContentProperties.FirstOrDefault(p => obj.GetType().GetProperty(p) != null), null, new[] { child });
                }
            }
        }

        /// <summary>
        /// An attribute sets a property, or wires an event to the view's method.
        /// </summary>
        void Set(object obj, XAttribute attribute)
        {
            string name = attribute.Name.LocalName, value = attribute.Value;
            EventInfo ev = obj.GetType().GetEvent(name);
            PropertyInfo property = obj.GetType().GetProperty(name);
            if (ev != null)
            {
                MethodInfo handler = root.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (handler == null) throw Error(attribute, "no method " + value + " for " + ev.Name);
                ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, root, handler));
            }
            else if (property == null)
            {
                throw Error(attribute, "no property " + name + " on " + obj.GetType().Name);
            }
            else if (value.StartsWith("{Binding") && obj is FrameworkElement element)
            {
                // Only a path is read from a {Binding}: any other part, such as a Mode or
                // Converter, stays in the path text. Other markup extensions such as
                // StaticResource reach Convert as plain text, where Silverlight resolves them.
                string path = value.Substring(8).Trim(' ', '}').Replace("Path=", "");
                element.Bind(property, path.Length == 0 ? null : path);
            }
            else
            {
                property.SetValue(obj, Convert(value, property.PropertyType, attribute.Parent));
            }
        }

        /// <summary>
        /// Children of a property element or the content: added to a list or a resource dictionary,
        /// else set; a property that the object lacks is an attached one, set by Owner.SetProp.
        /// </summary>
        void Place(object obj, string name, XName owner, IEnumerable<XElement> children)
        {
            PropertyInfo property = name == null ? null : obj.GetType().GetProperty(name);
            foreach (XElement child in children)
            {
                object value = Create(child);
                object current = property == null ? null : property.GetValue(obj);
                if (property == null && owner != null)
                {
                    MethodInfo setter = TypeOf(owner, child).GetMethod("Set" + name);
                    if (setter == null) throw Error(child, "no property " + name + " on " + obj.GetType().Name);
                    setter.Invoke(null, new[] { obj, value });
                }
                else if (property == null)
                {
                    throw Error(child, obj.GetType().Name + " takes no content");
                }
                else if (current is ResourceDictionary resources)
                {
                    resources[(string)child.Attribute(X + "Key")] = value;
                }
                else if (current is IList list && property.PropertyType != typeof(object))
                {
                    list.Add(value);
                }
                else
                {
                    property.SetValue(obj, value);
                }
            }
        }

        /// <summary>
        /// Plain conversions of a XAML or bound value to a property's type; context resolves prefix:Name.
        /// </summary>
        public static object Convert(object value, Type type, XElement context)
        {
            string text = value as string;
            if (text == null || type == typeof(string) || type == typeof(object)) return value;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (type == typeof(Type))
            {
                string[] parts = text.Split(':');
                XNamespace ns = parts.Length == 2 ? context.GetNamespaceOfPrefix(parts[0]) : context.GetDefaultNamespace();
                return new XamlLoader(null, null).TypeOf(ns + parts.Last(), context);
            }
            return System.Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}
