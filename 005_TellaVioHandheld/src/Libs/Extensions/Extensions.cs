using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TellaVio.Handheld.Libs.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>The first of the tasks to complete without fault, or null when all fault (or there are none).</summary>
        public static async Task<Task> WaitForAnyNonFaultedTaskAsync(this List<Task> tasks)
        {
            var pending = tasks.ToList();
            while (pending.Count > 0)
            {
                var done = await Task.WhenAny(pending).ConfigureAwait(false);
                if (done.Status == TaskStatus.RanToCompletion)
                    return done;
                pending.Remove(done);
            }
            return null;
        }
    }

    public static class StringExtensions
    {
        /// <summary>True when every character is a hexadecimal digit.</summary>
        public static bool IsHex(this string value) => value.All(Uri.IsHexDigit);
    }

    public static class CollectionExtensions
    {
        /// <summary>The index of the first item that matches, or -1.</summary>
        public static int FindIndex<T>(this ObservableCollection<T> collection, Predicate<T> match)
        {
            for (int i = 0; i < collection.Count; i++)
                if (match(collection[i]))
                    return i;
            return -1;
        }
    }

    public static class LayoutExtensions
    {
        static IEnumerable<View> Descendants(Layout<View> layout)
        {
            foreach (var child in layout.Children)
            {
                yield return child;
                if (child is Layout<View> inner)
                    foreach (var d in Descendants(inner))
                        yield return d;
            }
        }

        /// <summary>The view under the layout that has the focus, or null.</summary>
        public static View GetViewWithFocus(this StackLayout layout) => Descendants(layout).FirstOrDefault(v => v.IsFocused);

        /// <summary>The view under the layout whose AutomationId is name, or null.</summary>
        public static View GetViewWithName(this StackLayout layout, string name) => Descendants(layout).FirstOrDefault(v => v.AutomationId == name);
    }
}
