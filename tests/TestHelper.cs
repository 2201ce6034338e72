using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Ionic.Zip;
using Xunit;

// Forms and the static Program.MainForm are shared, so tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Igc2GoogleEarth.Tests
{
    /// <summary>
    /// Sets and reads the private fields that the converters' start methods set before they run
    /// their conversion threads.
    /// </summary>
    internal static class Fields
    {
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        internal static void Set(object target, string name, object value)
        {
            FindField(target.GetType(), name).SetValue(target, value);
        }

        internal static object Get(object target, string name)
        {
            return FindField(target.GetType(), name).GetValue(target);
        }

        internal static void Invoke(object target, string method)
        {
            target.GetType().GetMethod(method, Instance).Invoke(target, null);
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Instance);
                if (field != null)
                {
                    return field;
                }
            }

            throw new MissingFieldException(name);
        }
    }

    /// <summary>
    /// Answers every message box and dialog that opens while it lives: it records the text of a
    /// message box and closes it, and hands any other modal dialog to handleDialog, on the
    /// dialog's thread.
    /// </summary>
    internal sealed class FormAnswer : IDisposable
    {
        private readonly List<string> messages = new List<string>();
        private readonly Thread thread;
        private readonly Action<Form> handleDialog;
        private volatile bool stop;

        internal FormAnswer(Action<Form> handleDialog = null)
        {
            this.handleDialog = handleDialog;
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            stop = true;
            thread.Join();
        }

        private void Run()
        {
            var handled = new HashSet<Form>();
            while (!stop)
            {
                Thread.Sleep(50);
                Form[] forms;
                try
                {
                    forms = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    continue; // The collection changed while it was copied.
                }

                foreach (Form form in forms.Where(f => f.IsHandleCreated && f.Visible && !handled.Contains(f)))
                {
                    if (form.GetType().Name.EndsWith("MessageBoxForm", StringComparison.Ordinal))
                    {
                        handled.Add(form);
                        lock (messages)
                        {
                            messages.Add((string)Fields.Get(form, "msgbox_text"));
                        }

                        // Closed, a message box answers neither Yes nor OK, which the converters read
                        // as No.
                        form.BeginInvoke(new Action(form.Close));
                    }
                    else if (handleDialog != null && form.Modal)
                    {
                        handled.Add(form);
                        form.Invoke(new Action(() => handleDialog(form)));
                    }
                }
            }
        }

        internal string[] Texts
        {
            get
            {
                lock (messages)
                {
                    return messages.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// A folder of its own for each test's input and output files.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        internal readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Igc2GoogleEarth.Tests." + Guid.NewGuid().ToString("N"));

        internal TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        internal string Write(string name, params string[] lines)
        {
            string file = System.IO.Path.Combine(Path, name);
            // The converters read their input as Windows-1252.
            File.WriteAllText(file, string.Join("\r\n", lines) + "\r\n", System.Text.Encoding.GetEncoding(1252));
            return file;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }

    /// <summary>
    /// The .kml document of a .kmz archive, with the kml and gx prefixes bound.
    /// </summary>
    internal sealed class Kmz
    {
        internal readonly XmlDocument Document = new XmlDocument();
        internal readonly XmlNamespaceManager Names;
        internal readonly string[] Entries;

        internal Kmz(string kmzFile)
        {
            using (ZipFile zip = ZipFile.Read(kmzFile))
            {
                Entries = zip.Entries.Select(e => e.FileName).ToArray();
                using (var stream = new MemoryStream())
                {
                    zip.Entries.Single(e => e.FileName.EndsWith(".kml", StringComparison.Ordinal)).Extract(stream);
                    stream.Position = 0;
                    Document.Load(stream);
                }
            }

            Names = new XmlNamespaceManager(Document.NameTable);
            Names.AddNamespace("k", KmlDocument.XmlUrlKml);
            Names.AddNamespace("gx", KmlDocument.XmlUrlGX);
        }

        internal XmlNodeList All(string xpath)
        {
            return Document.SelectNodes(xpath, Names);
        }

        internal XmlNode One(string xpath)
        {
            XmlNode node = Document.SelectSingleNode(xpath, Names);
            Assert.True(node != null, "missing: " + xpath);
            return node;
        }

        internal string Text(string xpath)
        {
            return One(xpath).InnerText;
        }

        /// <summary>
        /// The coordinate lines of a coordinates element, without the blank first and last line.
        /// </summary>
        internal string[] Coordinates(string xpath)
        {
            return Text(xpath).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
