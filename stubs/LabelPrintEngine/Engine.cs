// Stand-in for the label engine SDK (the print namespace 001 and 009 use), which is a Windows host
// program of its own and not served here. A label format is a plain text file whose named
// substrings are written as {{Name}}; printing fills them and writes the label as a text file to
// the output folder (LABEL_OUTPUT, else a "Printed" folder beside the format file).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Seagull.BarTender.Print
{
    public enum Result
    {
        Success,
        Failure
    }

    public enum SaveOptions
    {
        DoNotSaveChanges
    }

    /// <summary>The engine host; it is alive once started.</summary>
    public class Engine
    {
        public Engine(bool start)
        {
            IsAlive = start;
            Documents = new Documents();
        }

        public bool IsAlive { get; }
        public Documents Documents { get; }
    }

    public class Documents
    {
        public LabelFormatDocument Open(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Label format not found", path);
            }
            return new LabelFormatDocument(path, File.ReadAllText(path));
        }
    }

    public class SubString
    {
        public SubString(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Value { get; set; } = string.Empty;
    }

    /// <summary>The named substrings of a label format, in the order they first appear.</summary>
    public class SubStrings : IEnumerable<SubString>
    {
        private readonly List<SubString> items;

        internal SubStrings(IEnumerable<string> names)
        {
            items = names.Distinct().Select(n => new SubString(n)).ToList();
        }

        public SubString this[string name] => items.FirstOrDefault(s => s.Name == name)
                                              ?? throw new KeyNotFoundException("No substring named " + name);

        public IEnumerator<SubString> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LabelFormatDocument
    {
        private static readonly Regex Placeholder = new Regex(@"\{\{(\w+)\}\}");
        private static int printed;
        private readonly string path;
        private readonly string text;
        private bool closed;

        internal LabelFormatDocument(string path, string text)
        {
            this.path = path;
            this.text = text;
            SubStrings = new SubStrings(Placeholder.Matches(text).Cast<Match>().Select(m => m.Groups[1].Value));
        }

        public SubStrings SubStrings { get; }

        public Result Print()
        {
            if (closed)
            {
                throw new InvalidOperationException("The label format is closed.");
            }
            var label = Placeholder.Replace(text, m => SubStrings[m.Groups[1].Value].Value);
            var folder = Environment.GetEnvironmentVariable("LABEL_OUTPUT");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), "Printed");
            }
            try
            {
                Directory.CreateDirectory(folder);
                var name = $"{Path.GetFileNameWithoutExtension(path)}-{DateTime.Now:yyyyMMddHHmmssfff}-{System.Threading.Interlocked.Increment(ref printed)}.txt";
                File.WriteAllText(Path.Combine(folder, name), label);
                return Result.Success;
            }
            catch (IOException)
            {
                return Result.Failure;
            }
            catch (UnauthorizedAccessException)
            {
                return Result.Failure;
            }
        }

        public void Close(SaveOptions saveOptions)
        {
            closed = true;
        }
    }
}
