// Example: the calls of the framework libraries 015 (logging, serialization, undo/redo,
// collections, threading, the JavaScript engine), 013 (shared-memory counters) and 014 (the job script).
// Run: mono Seagull.Framework.Example.exe
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Maestro.Library.Scripting;
using Seagull.Framework.Collections;
using Seagull.Framework.Logging;
using Seagull.Framework.Logging.Targets;
using Seagull.Framework.Serialization;
using Seagull.Framework.Threading;
using Seagull.Framework.Undo;
using Seagull.Performance;
using Seagull.Performance.SharedMemoryCounters;

namespace Seagull.Framework.Example
{
    /// <summary>
    /// Data carried through the XML and JSON round trips below; Copies is also the value the
    /// undo/redo demo changes from 2 to 5 and back.
    /// </summary>
    public class Settings
    {
        public string Printer { get; set; }
        public int Copies { get; set; }
    }

    /// <summary>
    /// Worker for the TemplateThread in Main; Runs is incremented before the compare, so Execute
    /// returns true on calls one and two and false on the third (3 &lt; 3), after which Shutdown
    /// reports 3 runs.
    /// </summary>
    internal class CountingWorker : IThreadWorker
    {
        public int Runs;
        public bool NeedsReset { get { return false; } }
        public bool Initialize(TemplateThread thread) { return true; }
        public bool Execute(TemplateThread thread) { return ++Runs < 3; }
        public void Reset(TemplateThread thread) { }
        public void Shutdown(TemplateThread thread) { Console.WriteLine("worker: done after {0} runs", Runs); }
        public void OnException(Exception ex) { Console.WriteLine("worker: " + ex.Message); }
    }

    internal static class Program
    {
        private static readonly Log _log = new Log();

        private static void Main()
        {
            // Logging: a console target at Info and above, on top of NLog.
            var console = new LoggerColoredConsoleLogTarget { LowestLogLevel = LogLevel.Info, Asynchronous = false };
            // The configuration is initialized before the first _log call, so the console target
            // is in place when that message is written.
            new LoggerConfiguration { Targets = { console } }.Initialize();
            _log.Info("Logging to the console, {0}", DateTime.Now.ToShortTimeString());

            // Serialization: XML and JSON round trips.
            var settings = new Settings { Printer = "Zebra", Copies = 2 };
            string xml = Serializer.ToString(settings);
            // The serialized XML spans several lines; removing the newlines prints it on one line.
            Console.WriteLine("xml: " + xml.Replace(Environment.NewLine, ""));
            // Reads the same XML back into a new Settings, so this prints Zebra if the round trip
            // kept the value.
            Console.WriteLine("back: " + Serializer.FromString<Settings>(xml).Printer);
            Console.WriteLine("json: " + JsonSerializer.ToString(settings));

            // Undo/redo of a property change.
            var undo = new NamedUndoRedoOperation();
            // The name, old value 2, new value 5 and setter go in together; Copies becomes 5 now,
            // and the prints after Undo and Redo show 2 and then 5.
            undo.SubmitAndExecute("Copies", settings.Copies, 5, v => settings.Copies = v);
            Console.WriteLine("copies {0}, undo '{1}'", settings.Copies, undo.CurrentUndoCommandName);
            undo.Undo();
            Console.WriteLine("after undo {0}", settings.Copies);
            undo.Redo();
            Console.WriteLine("after redo {0}", settings.Copies);

            // Collections: a least-recently-used cache and a priority queue.
            var cache = new Cache<string, int>(2);
            // With room for two entries, reading a makes b the least recently used, so setting c
            // drops b and keeps a.
            cache.Set("a", 1); cache.Set("b", 2); cache.Get("a"); cache.Set("c", 3);
            Console.WriteLine("cache keeps a: {0}, drops b: {1}", cache.Get("a"), cache.Get("b") == null);
            var queue = new PriorityQueue<int, string>();
            // Priority 9 is labelled high and priority 1 low; the value labelled high is expected
            // out first.
            queue.Enqueue(1, "low"); queue.Enqueue(9, "high");
            Console.WriteLine("first out: " + queue.Dequeue());

            // Threading: a worker thread woken by its timeout until it reports it is done.
            var worker = new CountingWorker();
            var thread = new TemplateThread { Worker = worker, SyncroTimeout = TimeSpan.FromMilliseconds(50), Name = "example" };
            thread.Start();
            // Polls at most 100 times at 50 ms, about five seconds, and leaves early once the
            // thread is no longer alive.
            for (int i = 0; i < 100 && thread.IsAlive; i++)
                Thread.Sleep(50);
            // Stop still runs if the loop above ran out while the thread was alive, waiting up to
            // five seconds.
            thread.Stop(TimeSpan.FromSeconds(5));

            // 013: counters shared between processes through a memory-mapped file.
            var definitions = new List<PerformanceCounterDefinition>
            {
                new PerformanceCounterDefinition("JobsPrinted", "Jobs printed", PerformanceCounterType.NumberOfItems)
            };
            // The group is created with its definitions before it is opened; the writer and the
            // reader find the counter by the same definition.
            MemoryPerformanceManager.CreateMemoryPerformanceCounterGroup("ExampleGroup", definitions);
            using (var group = MemoryPerformanceManager.GetMemoryPerformanceCounterGroup("ExampleGroup", definitions, false))
            {
                var writer = group.GetMemoryPerformanceCounterWriter(definitions[0]);
                writer.IncrementBy(3);
                // IncrementBy(3) then Increment() leaves JobsPrinted at 4, which the reader below
                // should print.
                writer.Increment();
                // A reader (normally in another process) opens the same named mapping.
                using (var readers = MemoryPerformanceManager.GetReadMemoryPerformanceCounterGroup("ExampleGroup"))
                    Console.WriteLine("JobsPrinted = " + readers.GetMemoryPerformanceCounterReader(definitions[0]).NextValue());
            }

            // 014: the XML job script.
            var script = new XScript();
            // BeginScript and EndScript bracket the elements; WriteStartElement and
            // WriteEndElement pair up by the name Command around Print.
            script.BeginScript("XMLScript", "2.0");
            script.WriteStartElement("Command");
            script.WriteAttribute("Name", "Job1");
            script.WriteElement("Print", "Label.btw");
            script.WriteEndElement("Command");
            script.EndScript();
            // Script holds bytes; they are decoded as UTF-8 and a leading byte order mark
            // character is trimmed before printing.
            Console.WriteLine("script: " + Encoding.UTF8.GetString(script.Script).TrimStart('\uFEFF'));

            // 015's JavaScript engine: its native V8 is served for x64 Linux only, none for Arm.
            try
            {
                using (var engine = new JavaScriptEngine.JavaScriptEngine())
                    Console.WriteLine("javascript 6*7 = " + engine.Evaluate("6*7"));
            }
            catch (Exception e)
            {
                // GetBaseException gives the innermost exception, and only the first line of its
                // message is printed.
                Console.WriteLine("javascript: the engine cannot load on this machine (" + e.GetBaseException().Message.Split('\n')[0] + "); no native V8 is served for Arm");
            }
            // Flushes logging last, after all other output of Main.
            LogManagerFlush();
        }

        private static void LogManagerFlush()
        {
            new LoggerConfiguration().Flush();
        }
    }
}
