// Stand-in for the Java bridge of Xamarin.Android: java.lang.Object (which wraps the strings and
// arrays handed to Java callbacks) and java.io.File.
namespace Java.Lang
{
    public class Object
    {
        public Object() { }

        Object(object value) => Value = value;

        /// <summary>The .NET value a wrapped Java string or array stands for.</summary>
        public object Value { get; }

        public static implicit operator Object(string value) => value == null ? null : new Object(value);

        public static implicit operator Object(Object[] value) => value == null ? null : new Object(value);

        public override string ToString() => Value?.ToString() ?? base.ToString();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = path;

        public File(File parent, string name) => AbsolutePath = System.IO.Path.Combine(parent.AbsolutePath, name);

        public string AbsolutePath { get; }

        public string Name => System.IO.Path.GetFileName(AbsolutePath);

        public File ParentFile => new File(System.IO.Path.GetDirectoryName(AbsolutePath));
    }
}

// Namespaces the app imports without using a type of them.
namespace Java.Interop { internal static class Namespace { } }
namespace Java.Text { internal static class Namespace { } }
namespace Java.Util { internal static class Namespace { } }
