// Stand-in for MAUI's XAML compiler: a source generator emitting each x:Class's x:Name fields and InitializeComponent().
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace StandIn.Xaml
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        const string MauiNs = "http://schemas.microsoft.com/dotnet/2021/maui";
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string ToolkitNs = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";

        static readonly string[] MauiNamespaces = { "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics", "Microsoft.Maui" };
        static readonly string[] ToolkitNamespaces =
        {
            "CommunityToolkit.Maui.Behaviors", "CommunityToolkit.Maui.Converters", "CommunityToolkit.Maui.Views", "CommunityToolkit.Maui.Layouts",
            "CommunityToolkit.Maui.ImageSources", "CommunityToolkit.Maui.Core", "CommunityToolkit.Maui.Animations", "CommunityToolkit.Maui",
        };

        static readonly DiagnosticDescriptor DuplicateClass = new("XSG001", "Duplicate x:Class",
            "{0} declares x:Class {1}, already declared by {2}; only {2} is compiled", "StandIn.Xaml", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor MissingSource = new("XSG002", "Merged dictionary not found",
            "{0}: ResourceDictionary Source {1} is not among the XAML files", "StandIn.Xaml", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor BadXaml = new("XSG003", "XAML not readable",
            "{0}: {1}", "StandIn.Xaml", DiagnosticSeverity.Warning, true);

        sealed class XamlFile
        {
            public XamlFile(string path, string text)
            {
                Path = path;
                Text = text;
            }

            public string Path { get; }
            public string Text { get; }
            public XDocument Document { get; set; }
        }

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(f => f.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((f, ct) => new XamlFile(Normalize(f.Path.Replace('\\', '/')), f.GetText(ct)?.ToString() ?? ""))
                .Collect();
            context.RegisterSourceOutput(files.Combine(context.CompilationProvider), (spc, pair) => Emit(spc, pair.Left, pair.Right));
        }

        static void Emit(SourceProductionContext context, ImmutableArray<XamlFile> files, Compilation compilation)
        {
            var all = new List<XamlFile>();
            foreach (var file in files.OrderBy(f => f.Path, StringComparer.Ordinal))
            {
                try
                {
                    file.Document = XDocument.Parse(file.Text);
                    all.Add(file);
                }
                catch (XmlException e)
                {
                    context.ReportDiagnostic(Diagnostic.Create(BadXaml, Location.None, file.Path, e.Message));
                }
            }
            var byPath = all.ToDictionary(f => f.Path, StringComparer.OrdinalIgnoreCase);
            var classRoots = new Dictionary<string, XElement>();
            var declaredBy = new Dictionary<string, string>();
            foreach (var file in all)
                if (ClassOf(file) is string cls && !classRoots.ContainsKey(cls))
                    classRoots[cls] = file.Document.Root;

            foreach (var file in all)
            {
                var cls = ClassOf(file);
                if (cls == null)
                    continue;
                if (declaredBy.TryGetValue(cls, out var first))
                {
                    context.ReportDiagnostic(Diagnostic.Create(DuplicateClass, Location.None, file.Path, cls, first));
                    continue;
                }
                declaredBy[cls] = file.Path;
                var symbol = compilation.GetTypeByMetadataName(cls);
                if (symbol == null || symbol.DeclaringSyntaxReferences.Length == 0)
                    continue; // its code-behind is not in this build
                context.AddSource(cls + ".xaml.g.cs", Generate(context, file, cls, symbol, compilation, classRoots, byPath));
            }
        }

        static string ClassOf(XamlFile file) => file.Document.Root?.Attribute(XName.Get("Class", XNs))?.Value;

        static string Generate(SourceProductionContext context, XamlFile file, string cls, INamedTypeSymbol symbol, Compilation compilation,
            Dictionary<string, XElement> classRoots, Dictionary<string, XamlFile> byPath)
        {
            var root = file.Document.Root;
            var dot = cls.LastIndexOf('.');
            var ns = dot < 0 ? null : cls.Substring(0, dot);
            var name = cls.Substring(dot + 1);
            var rootType = Resolve(root, compilation, classRoots, 0);
            var baseClause = rootType != null && symbol.BaseType?.SpecialType == SpecialType.System_Object
                ? " : " + rootType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat) : "";

            var fields = new List<(string Name, string Type, string Modifier)>();
            var seen = new HashSet<string>();
            foreach (var element in Named(root))
            {
                var fieldName = element.Attribute(XName.Get("Name", XNs)).Value;
                if (!SyntaxFacts.IsValidIdentifier(fieldName) || !seen.Add(fieldName) || symbol.GetMembers(fieldName).Length > 0)
                    continue;
                var type = Resolve(element, compilation, classRoots, 0)?.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat) ?? "object";
                var modifier = (element.Attribute(XName.Get("FieldModifier", XNs))?.Value ?? "private").ToLowerInvariant();
                if (modifier == "notpublic")
                    modifier = "internal";
                fields.Add((fieldName, type, modifier));
            }

            var fileName = file.Path.Substring(file.Path.LastIndexOf('/') + 1);
            var sources = new List<(string Key, string Text)>();
            CollectSources(context, file, fileName, byPath, sources, new HashSet<string>(StringComparer.OrdinalIgnoreCase));

            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated/> by the stand-in XAML compiler (stubs/Xaml) from " + fileName);
            sb.AppendLine("#nullable disable");
            if (ns != null)
                sb.AppendLine("namespace " + ns).AppendLine("{");
            sb.AppendLine("    partial class " + name + baseClause).AppendLine("    {");
            foreach (var f in fields)
                sb.AppendLine($"        {f.Modifier} {f.Type} {Escape(f.Name)};");
            sb.AppendLine();
            sb.AppendLine("        [global::System.CodeDom.Compiler.GeneratedCode(\"StandIn.Xaml\", \"1.0\")]");
            sb.AppendLine("        private void InitializeComponent()").AppendLine("        {");
            sb.AppendLine($"            global::StandIn.XamlLoader.Load(this, {Literal(fileName)}, __Xaml, __XamlSources);");
            var i = 0;
            foreach (var f in fields)
                sb.AppendLine($"            {Escape(f.Name)} = global::StandIn.XamlLoader.FindName(this, {Literal(f.Name)}) is {f.Type} __n{i} ? __n{i++} : default;");
            sb.AppendLine("        }");
            sb.AppendLine();
            sb.AppendLine("        private const string __Xaml = " + Literal(file.Text) + ";");
            sb.Append("        private static readonly string[] __XamlSources = new string[] {");
            foreach (var (key, text) in sources)
                sb.AppendLine().Append("            ").Append(Literal(key)).Append(", ").Append(Literal(text)).Append(',');
            sb.AppendLine(" };");
            sb.AppendLine("    }");
            if (ns != null)
                sb.AppendLine("}");
            return sb.ToString();
        }

        /// <summary>Elements with x:Name, not counting the root nor anything inside a template (those are named per item).</summary>
        static IEnumerable<XElement> Named(XElement root)
        {
            var stack = new Stack<XElement>(root.Elements().Reverse());
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (e.Name.NamespaceName == MauiNs && (e.Name.LocalName == "DataTemplate" || e.Name.LocalName == "ControlTemplate"))
                    continue;
                if (e.Attribute(XName.Get("Name", XNs)) != null)
                    yield return e;
                foreach (var child in e.Elements().Reverse())
                    stack.Push(child);
            }
        }

        /// <summary>The dictionaries merged through Source="...", keyed by their path relative to the first file's folder.</summary>
        static void CollectSources(SourceProductionContext context, XamlFile file, string key, Dictionary<string, XamlFile> byPath,
            List<(string, string)> sources, HashSet<string> done)
        {
            if (!done.Add(file.Path))
                return;
            var folder = file.Path.Substring(0, file.Path.LastIndexOf('/') + 1);
            foreach (var dictionary in file.Document.Descendants(XName.Get("ResourceDictionary", MauiNs)))
            {
                var source = dictionary.Attribute("Source")?.Value;
                if (string.IsNullOrEmpty(source))
                    continue;
                var full = Normalize(source.StartsWith("/") ? source : folder + source);
                var merged = byPath.TryGetValue(full, out var found) ? found
                    : source.StartsWith("/") ? byPath.Values.FirstOrDefault(f => f.Path.EndsWith(source, StringComparison.OrdinalIgnoreCase)) : null;
                if (merged == null)
                {
                    context.ReportDiagnostic(Diagnostic.Create(MissingSource, Location.None, file.Path, source));
                    continue;
                }
                var mergedKey = Normalize(source.StartsWith("/") ? source.TrimStart('/') : KeyFolder(key) + source);
                if (done.Contains(merged.Path))
                    continue;
                sources.Add((mergedKey, merged.Text));
                CollectSources(context, merged, mergedKey, byPath, sources, done);
            }
        }

        static string KeyFolder(string key) => key.Contains("/") ? key.Substring(0, key.LastIndexOf('/') + 1) : "";

        static string Normalize(string path)
        {
            var parts = new List<string>();
            foreach (var part in path.Split('/'))
            {
                if (part == "..")
                {
                    if (parts.Count > 0 && parts[parts.Count - 1] != ".." && parts[parts.Count - 1] != "")
                        parts.RemoveAt(parts.Count - 1);
                    else
                        parts.Add(part);
                }
                else if (part != "." && (part != "" || parts.Count == 0))
                    parts.Add(part);
            }
            return string.Join("/", parts);
        }

        /// <summary>The type of an element from its xmlns; a type of this app that is missing stands as the root type of its own
        /// .xaml (its nearest known base), else null.</summary>
        static INamedTypeSymbol Resolve(XElement element, Compilation compilation, Dictionary<string, XElement> classRoots, int depth)
        {
            var xmlns = element.Name.NamespaceName;
            IEnumerable<string> namespaces;
            if (xmlns == MauiNs)
                namespaces = MauiNamespaces;
            else if (xmlns == ToolkitNs)
                namespaces = ToolkitNamespaces;
            else if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal) || xmlns.StartsWith("using:", StringComparison.Ordinal))
                namespaces = new[] { xmlns.Substring(xmlns.IndexOf(':') + 1).Split(';')[0].Trim() };
            else
                return null;
            foreach (var ns in namespaces)
            {
                var full = ns + "." + element.Name.LocalName;
                if (compilation.GetTypeByMetadataName(full) is INamedTypeSymbol found)
                    return found;
                if (depth < 8 && classRoots.TryGetValue(full, out var root))
                    return Resolve(root, compilation, classRoots, depth + 1);
            }
            return null;
        }

        static string Escape(string identifier) => SyntaxFacts.GetKeywordKind(identifier) != SyntaxKind.None ? "@" + identifier : identifier;

        static string Literal(string text) => "@\"" + text.Replace("\"", "\"\"") + "\"";
    }
}
